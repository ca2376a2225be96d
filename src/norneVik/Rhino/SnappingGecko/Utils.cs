/*
 * Reports whether a type, or any class in its base chain, is built from a given open generic type
 * definition.
 */
using System;
using System.Security.Cryptography;

namespace norneVik.Rhino.SnappingGecko
{
    public static class Utils
    {
        public static bool IsSubclassOfRawGeneric(Type generic, Type toCheck)
        {
            // toCheck itself is tested first, so List<int> matches List<>; only BaseType is
            // followed, so interfaces are never tested.
            while (toCheck is object && toCheck != typeof(object))
            {
                Type type;
                if (toCheck.IsGenericType)
                    type = toCheck.GetGenericTypeDefinition();
                else
                    type = toCheck;

                if (generic == type)
                    return true;
                else
                    toCheck = toCheck.BaseType;
            }
            return false;
        }
    }
}
