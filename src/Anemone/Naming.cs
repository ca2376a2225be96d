/*
 * Renames Grasshopper parameter nicknames from index first onward: any nickname that parses as an
 * integer, after dropping one leading '3', is replaced with a shared prefix plus its offset from
 * first, for outputs and inputs alike.
 */
using Grasshopper.Kernel;
using RhinoUtil;

namespace Anemone;

public static class Naming
{
    public static void FixOutputNicknames(ref GH_ComponentParamServer @params, int first)
    {
        var last = @params.Output.Count - 1;

        for (var i = first; i <= last; i++)
        {
            var text = @params.Output[i].NickName;
            // For example, "312" becomes "12" and is renamed, while "3" becomes empty, fails
            // parsing and keeps its name.
            if (text.Length > 0 && text[0] == '3')
            {
                text = text.Remove(0, 1);
            }

            if (int.TryParse(text, out _))
            {
                // The number restarts at zero at first, so index first+2 gets the prefix plus "2".
                @params.Output[i].NickName = Constants.Input_Prefixes[8] + (i - first);
            }
        }
    }

    public static void FixInputNicknames(ref GH_ComponentParamServer @params, int first)
    {
        var last = @params.Input.Count - 1;

        for (var i = first; i <= last; i++)
        {
            var nickname = @params.Input[i].NickName;
            if (nickname.Length > 0 && nickname[0] == '3')
            {
                nickname = nickname.Remove(0, 1);
            }

            if (int.TryParse(nickname, out _))
            {
                @params.Input[i].NickName = Constants.Input_Prefixes[8] + (i - first);
            }
        }
    }
}
