/*
 * Reads values from Grasshopper parameters through late-bound member access, with member names
 * supplied by Module1 at runtime. TryGetFirstGoo chooses one of two sources on a parameter by a
 * count read from it, then invokes a member on that source with true and casts the result to
 * IGH_Goo. TryReadDataTree returns the first non-empty string tree of two read from the fourth
 * input. Both return null on any binding or cast failure, and every access goes through
 * GetDynamicMember or InvokeDynamicMember.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Runtime.CompilerServices;

namespace WildBoar
{
    public partial class TextWriter : WB_Component
    {
        private static IGH_Goo TryGetFirstGoo(object param)
        {
            dynamic inputVal = null, strDyn = null;
            IGH_Goo firstGoo = null;
            try
            {
                inputVal = GetDynamicMember(param, Module1.nil<string>(1070288245u));
                strDyn = GetDynamicMember(param, Module1.ResolveFallbackKey<string>(2813722652u));
                firstGoo = null;
                // A count above zero selects inputVal, and zero or less falls to strDyn. A value
                // that is not an int throws, and the catch below handles it.
                if ((int)GetDynamicMember(param, Module1.nil<string>(297300833u)) > 0)
                {
                    // The source is used only when this boolean member reads false.
                    if (inputVal != null && !GetDynamicMember(inputVal, Module1.nka<string>(720421866u)))
                        firstGoo = (IGH_Goo)InvokeDynamicMember(inputVal, Module1.njf<string>(3869966116u), true);
                }
                else if (strDyn != null && !GetDynamicMember(strDyn, Module1.nie<string>(1910308580u)))
                {
                    firstGoo = (IGH_Goo)InvokeDynamicMember(strDyn, Module1.nil<string>(3806219758u), true);
                }
            }
            catch
            {
                // A missing member or a failed cast yields null rather than an exception.
                return null;
            }
            return firstGoo;
        }

        private GH_Structure<GH_String> TryReadDataTree()
        {
            GH_Structure<GH_String> result = null;
            try
            {
                // With fewer than four inputs this index throws, and the method returns null.
                object docObject = Params.Input[3];
                var dataTreeHandle = GetDynamicMember(docObject, Module1.GetErrorText<string>(824782853u)) as GH_Structure<GH_String>;
                var dataTreeOrigin = GetDynamicMember(docObject, Module1.GetIdentifierText<string>(3734153867u)) as GH_Structure<GH_String>;
                result = null;
                // The first candidate wins whenever it holds data. For example, counts 0 and 5
                // return the second tree, 2 and 5 return the first, and 0 and 0 return null. The
                // as casts give null for any other type.
                if (dataTreeHandle != null && dataTreeHandle.DataCount > 0)
                    result = dataTreeHandle;
                else if (dataTreeOrigin != null && dataTreeOrigin.DataCount > 0)
                    result = dataTreeOrigin;
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Binds the member read at runtime with TextWriter as the access context. An absent member
        /// raises RuntimeBinderException, which the callers catch.
        /// </summary>
        private static dynamic GetDynamicMember(object target, string name)
        {
            var site = CallSite<Func<CallSite, object, object>>.Create(
                Microsoft.CSharp.RuntimeBinder.Binder.GetMember(
                    CSharpBinderFlags.None,
                    name,
                    typeof(TextWriter),
                    new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            return site.Target(site, target);
        }

        private static dynamic InvokeDynamicMember(object target, string name, bool argument)
        {
            // UseCompileTimeType makes the binder treat the second argument as bool when it
            // chooses an overload.
            var site = CallSite<Func<CallSite, object, bool, object>>.Create(
                Microsoft.CSharp.RuntimeBinder.Binder.InvokeMember(
                    CSharpBinderFlags.None,
                    name,
                    null,
                    typeof(TextWriter),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
            return site.Target(site, target, argument);
        }
    }
}
