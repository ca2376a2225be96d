/*
 * Declares the inputs and outputs of a Grasshopper component and pushes text values into its input
 * parameters at run time. Registration adds five inputs (a toggle, three texts with one read as a
 * whole tree, and an optional mode text seeded with one preset item) and two text outputs.
 * SetParamDisplay reaches into an input's data through members bound by name at run time and
 * stores one text item at path {0}. RefreshPortDisplay then locks the component and asks the
 * document for a new solution.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace WildBoar
{
    public partial class TextWriter : WB_Component
    {
        /// <summary>
        /// Puts value into the data of input index as one text item at path {0}, after a
        /// no-argument call on that data. Three dynamic call sites do the work in order, each bound
        /// by member name through the C# runtime binder. If a member isn't found on the runtime
        /// type, the binder throws RuntimeBinderException. An index outside the input list throws
        /// before any binding happens.
        /// </summary>
        private void SetParamDisplay(int index, string value)
        {
            object param = Params.Input[index];

            // The parameter is held as object, so this member lookup is resolved at run time
            // against its actual type.
            CallSite<Func<CallSite, object, object>> getMember = CallSite<Func<CallSite, object, object>>.Create(
                Binder.GetMember(CSharpBinderFlags.None, Module1.niu<string>(unchecked((3806220354u ^ 1042202753u) + 3371013215u) ^ 2114502995u), typeof(TextWriter),
                    new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            object data = getMember.Target(getMember, param);

            CallSite<Action<CallSite, object>> invokeEmpty = CallSite<Action<CallSite, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, Module1.nih<string>(unchecked(2037390960u - 3579257086u + 3504739928u + 3375883616u) ^ 3358395320u ^ 3358395320u), null, typeof(TextWriter),
                    new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            // This call must run before the one that adds value, because both work on the same
            // data object read above.
            invokeEmpty.Target(invokeEmpty, data);

            // UseCompileTimeType on the last two arguments makes the binder use GH_String and
            // GH_Path as their static types when it picks an overload. The target itself is bound
            // by its runtime type.
            CallSite<Action<CallSite, object, GH_String, GH_Path>> invokeWithValue = CallSite<Action<CallSite, object, GH_String, GH_Path>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, Module1.nie<string>(4144342795u ^ 3250037128u), null, typeof(TextWriter),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
            // GH_Path(0) is the single path {0}. For example, value "abc" ends up as one item
            // "abc" on branch {0}.
            invokeWithValue.Target(invokeWithValue, data, new GH_String(value), new GH_Path(0));
        }

        private void RefreshPortDisplay(params int[] indices)
        {
            // While Locked is true the component is disabled, so the solution requested below runs
            // without solving this component.
            Locked = true;
            GH_Document doc = OnPingDocument();
            // OnPingDocument returns null when the component isn't in a document, and the method
            // then leaves without starting a solution.
            if (doc == null) return;
            // false asks for a new solution without expiring every object first, so only objects
            // already expired recompute.
            doc.NewSolution(false);
            Locked = false;
        }

        /// <summary>
        /// Adds the five inputs in order, so their positions 0 to 4 are the indices that
        /// Params.Input and SetParamDisplay use. It then marks some inputs optional and seeds the
        /// mode input.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Holds the index that AddTextParameter returns, so the mode input is always found by
            // the index it was added at.
            int modeIndex;
            // unchecked lets the constant arithmetic in the key arguments wrap on overflow. In a
            // checked context these constant expressions would not build.
            unchecked
            {
                // Boolean input at index 0, read one item at a time, defaulting to false.
                pManager.AddBooleanParameter(Module1.GetUnknownTokenMessage<string>(85746705u ^ 149774870u), Module1.GetResultText<string>(2763343964u - 3122782078u), Module1.GetUnexpectedCharMessage<string>((270776332u ^ 1702136283u) - 1030049882u), GH_ParamAccess.item, false);
                // Text input at index 1 with a default text, so leaving it unconnected still gives
                // the component a value.
                pManager.AddTextParameter(Module1.nki<string>(4130491635u - 3597409255u), Module1.nif<string>(3096433712u - 1589822763u ^ 3371343208u ^ 3371343208u), Module1.njv<string>((590403452u ^ 1956974837u) + 1560861078u + 2978517733u), GH_ParamAccess.item, Module1.nij<string>(859083480u + 1269570541u));
                // Text input at index 2 whose default is the empty text.
                pManager.AddTextParameter(Module1.ResolveSearchText<string>(3345974309u - 224943688u - 296893560u), Module1.GetMissingParenMessage<string>(411092498u ^ 352761167u ^ 3039289400u ^ 3039289400u), Module1.GetDigitsSettingKey<string>(3200934060u - 608006917u + 2289347482u), GH_ParamAccess.item, "");
                pManager.AddTextParameter(Module1.GetParseErrorMessage<string>(290617834u - 2465583992u + 3507825833u), Module1.niq<string>((2489949880u ^ 3419064328u) - 253888934u), Module1.ResolveLogSuffix<string>(868605376u + 1205890442u - 3193751872u ^ 2860510467u), GH_ParamAccess.tree, "");
                // The text input above takes a whole data tree, so one solution writes all of it.
                modeIndex = pManager.AddTextParameter(Module1.ResolveLogSuffix<string>(285885233u + 2661495599u + 584159486u + 3349176905u), Module1.GetMissingParenMessage<string>(2441486804u ^ 4097932479u ^ 2003664708u), Module1.njr<string>(1937896154u + 932534857u), GH_ParamAccess.item);
            }
            // Inputs 0 and 3 stay required; 1, 2 and the mode input at 4 may be left unconnected.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[modeIndex].Optional = true;

            // The calls below give the mode input one preset text item at path {0}, first clearing
            // whatever it holds.
            object param = pManager[modeIndex];

            // param is held as object, so both members are bound by name at run time. A missing
            // member throws RuntimeBinderException during registration.
            CallSite<Func<CallSite, object, object>> getFirstMember = CallSite<Func<CallSite, object, object>>.Create(
                Binder.GetMember(CSharpBinderFlags.None, Module1.GetErrorText<string>(unchecked((1358432056u ^ 95684301u) + 3738836022u + 742600458u) ^ 110057773u ^ 110057773u), typeof(TextWriter),
                    new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            CallSite<Action<CallSite, object>> invokeEmpty = CallSite<Action<CallSite, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, Module1.ResolveSeparatorTip<string>(unchecked(482198443u - 3428774574u)), null, typeof(TextWriter),
                    new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            invokeEmpty.Target(invokeEmpty, getFirstMember.Target(getFirstMember, param));

            CallSite<Func<CallSite, object, object>> getSecondMember = CallSite<Func<CallSite, object, object>>.Create(
                Binder.GetMember(CSharpBinderFlags.None, Module1.ResolveLabel<string>(unchecked(1339120533u - 1362361519u)), typeof(TextWriter),
                    new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            CallSite<Action<CallSite, object, GH_String, GH_Path>> invokeWithValue = CallSite<Action<CallSite, object, GH_String, GH_Path>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, Module1.GetUnexpectedCharMessage<string>(3496907876u ^ 1432808330u ^ 1127136834u ^ 1127136834u), null, typeof(TextWriter),
                    new[]
                    {
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                        CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
                    }));
            // The preset is a GH_String at path {0}, and its arguments are bound by their static
            // types as in SetParamDisplay.
            invokeWithValue.Target(invokeWithValue, getSecondMember.Target(getSecondMember, param), new GH_String(Module1.ResolveStateKey<string>(2432776978u ^ 1771401378u ^ 1007475801u ^ 1007475801u)), new GH_Path(0));
        }

        /// <summary>
        /// Adds two text outputs at indices 0 and 1, each giving one item per solution.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            unchecked
            {
                pManager.AddTextParameter(Module1.ResolveSeparatorTip<string>((2000549716u ^ 232435282u ^ 1134066256u) + 4269305497u), Module1.GetParseErrorMessage<string>(2423696395u + 1041539151u - 1322538378u), Module1.ResolveAccessibleName<string>(631353373u - 1333576699u + 3183987947u), GH_ParamAccess.item);
                pManager.AddTextParameter(Module1.niz<string>(357533113u ^ 39876105u ^ 1974845181u ^ 3993233383u ^ 3993233383u), Module1.niz<string>(((389682936u ^ 18848051u) - 1796721037u) ^ 3969702423u), Module1.njo<string>(2869617404u ^ 3889971092u), GH_ParamAccess.item);
            }
        }
    }
}
