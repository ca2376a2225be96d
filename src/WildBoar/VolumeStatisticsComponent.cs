/*
 * Grasshopper component that measures the volume of each valid closed Brep in an input list and
 * reports the largest and smallest solids with their input indices, plus the mean and total
 * volume. SolveInstanceCore reads the list and stops with a warning on any null item. It skips
 * invalid or open Breps, stores each measured solid as a (Brep, index, volume) tuple, and then
 * writes six outputs in the order they are registered.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WildBoar
{
    public class VolumeStatisticsComponent : WB_Component
    {
        public VolumeStatisticsComponent()
            : base("按体积分析实体", "VolStats", "最大、最小体积实体及其索引，平均体积和总体积（仅有效实体）", "WildBoar", "Geometry") { }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.按体积分析实体;
            }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            unchecked
            {
                // The single input uses list access, so one solve receives every Brep at once and
                // can compare them.
                pManager.AddBrepParameter(Module1.ResolveLaunchText<string>(3812724351U - 4462649U), Module1.nie<string>(101724531U - 1485107255U + 976700138U ^ 2903946662U), Module1.nio<string>(1550864140U + 2866842699U ^ 1115090505U ^ 1115090505U), GH_ParamAccess.list);
            }
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            unchecked
            {
                // The registration order fixes output slots 0 to 5, which SolveInstanceCore fills
                // by index: largest Brep, its index, smallest Brep, its index, mean volume and
                // total volume.
                pManager.AddBrepParameter(Module1.ResolveAccessibleName<string>(1086469220U - 1561616454U), Module1.njj<string>(184582536U - 3446327763U + 4171771568U), Module1.njv<string>(2845793180U + 3077245213U + 2828905129U));
                pManager.AddIntegerParameter(Module1.nkk<string>(4095463920U + 31252285U + 3858325152U ^ 1687718678U ^ 1687718678U), Module1.njy<string>(3804448130U ^ 695691461U), Module1.ResolveLaunchText<string>(1284561511U + 2668216301U + 3767611820U));
                pManager.AddBrepParameter(Module1.ResolveLabel<string>(558969852U - 3046860605U), Module1.nit<string>(3770068361U - 2584260979U - 1039672350U ^ 343035557U ^ 1824453326U ^ 1824453326U), Module1.njz<string>((4151815975U ^ 1468542188U ^ 1335204899U) - 2477031541U ^ 1956549812U ^ 1956549812U));
                pManager.AddIntegerParameter(Module1.nkf<string>((730451652U ^ 3287409651U) - 3084478940U + 4255790693U), Module1.niv<string>(3815251852U - 4232064498U + 3076955659U), Module1.ResolveLogSuffix<string>((4094589668U ^ 2076412684U ^ 2849081325U) + 1009850472U ^ 2582068600U ^ 2582068600U));
                pManager.AddNumberParameter(Module1.nkg<string>(2622370619U - 3253414858U ^ 3638448874U ^ 3811318806U), Module1.ResolveLogPrefix<string>(4261115053U - 1487038560U + 3736690281U), Module1.njp<string>(3725613198U + 2347754712U ^ 891805692U ^ 891805692U));
                pManager.AddNumberParameter(Module1.nie<string>(3307848842U + 2317647970U ^ 589064835U ^ 589064835U), Module1.nit<string>(1774774693U - 768655413U - 825217137U - 1784040661U), Module1.nil<string>(1353628962U ^ 924907047U));
            }
        }

        protected override void SolveInstanceCore(IGH_DataAccess DA)
        {
          List<Brep> list = new List<Brep>();
          // If the list cannot be read, the solve returns without setting any output or message.
          if (!DA.GetDataList(0, list))
            return;
          if (list == null || list.Count == 0)
            return;
          List<(Brep, int, double)> valueTupleList = new List<(Brep, int, double)>();
          for (int index = 0; index < list.Count; index++)
          {
            // One null item ends the whole solve with a warning and no outputs, even when other
            // items are valid solids.
            if (list[index] == null)
            {
              this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Module1.nif<string>(unchecked(2583040437U + 738517244U)));
              return;
            }
            // Invalid or open Breps are skipped silently and do not count toward the mean or the
            // total.
            if (!list[index].IsValid || !list[index].IsSolid)
              continue;
            // When Compute returns null, that Brep is also left out.
            VolumeMassProperties properties = VolumeMassProperties.Compute(list[index]);
            if (properties != null)
              valueTupleList.Add((list[index], index, properties.Volume));
          }
          if (valueTupleList.Count != 0)
          {
            (Brep, int, double) valueTuple1 = valueTupleList.OrderByDescending(item => item.Item3).First();
            (Brep, int, double) valueTuple2 = valueTupleList.OrderBy(item => item.Item3).First();
            double num1 = valueTupleList.Sum(item => item.Item3);
            // The mean divides only by the measured solids. With volumes 5 and 2, the total is 7
            // and the mean is 3.5.
            double num2 = num1 / valueTupleList.Count;
            DA.SetData(0, valueTuple1.Item1);
            DA.SetData(1, valueTuple1.Item2);
            DA.SetData(2, valueTuple2.Item1);
            DA.SetData(3, valueTuple2.Item2);
            DA.SetData(4, num2);
            DA.SetData(5, num1);
            return;
          }
          // Reached when no input produced a volume; only the warning is emitted.
          this.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Module1.GetErrorText<string>(unchecked((1913443338U ^ 63563685U) - 3474740553U ^ 2250350953U)));
        }

        public override Guid ComponentGuid
        {
            get
            {
                // Grasshopper identifies the component by this GUID in saved definitions, so the
                // returned value has to stay the same.
                return new Guid(Module1.njv<string>(unchecked((141116276U ^ 3153080546U) + 2946850438U)));
            }
        }
    }
}
