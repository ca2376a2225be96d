/*
 * Gives typed access to images and icons embedded in the assembly. Each property asks one lazily
 * created ResourceManager for an object by key, using the culture held in Culture, and casts the
 * result to Bitmap or Icon. The manager is built on the first property read and reused afterwards,
 * so all getters share it and the culture setting. Property names and resource keys do not always
 * match, so the key string inside each getter is what ties the property to its resource entry.
 */
namespace Anemone.My.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute(), global::Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute(), global::Microsoft.VisualBasic.HideModuleNameAttribute()]
    internal static class Resources
    {
        /// <summary>
        /// Starts as null and is filled once by the ResourceManager getter; nothing here resets it.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Left null unless Culture is set, and while it is null GetObject uses the current UI
        /// culture. A value set here applies to every getter below from then on.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // There is no lock, so two threads arriving together may each build a manager, and
                // the last assignment is kept. Reads after that get the cached manager.
                if (object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the name of the embedded resources. A mismatch does
                    // not fail here; instead the first GetObject call throws
                    // MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Anemone.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            // Changing the culture affects only later reads; objects already returned keep the
            // variant they were loaded from.
            set
            {
                resourceCulture = value;
            }
        }

        internal static global::System.Drawing.Bitmap AneBitmap
        {
            get
            {
                // The key "ane" differs from the property name, so the property can be renamed
                // freely, but renaming the resource means changing this string. GetObject returns
                // null for an unknown key, and casting null succeeds, so a missing entry yields
                // null rather than an exception.
                object obj = ResourceManager.GetObject("ane", resourceCulture);
                // The cast throws InvalidCastException if the entry holds something other than a
                // Bitmap. The same holds for every Bitmap getter below.
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap browse23
        {
            get
            {
                object obj = ResourceManager.GetObject("browse23", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Buffer
        {
            get
            {
                object obj = ResourceManager.GetObject("Buffer", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap IkBitmapOne
        {
            get
            {
                // Here and in the next getter, the keys are "ik1" and "ik2", not the property
                // names.
                object obj = ResourceManager.GetObject("ik1", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap IkBitmapTwo
        {
            get
            {
                object obj = ResourceManager.GetObject("ik2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap IkoBitmap27
        {
            get
            {
                // Uses the key "iko27". The similarly named IkoBitmap16 at the end reads a
                // separate entry, "iko16".
                object obj = ResourceManager.GetObject("iko27", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap ikonatryb
        {
            get
            {
                object obj = ResourceManager.GetObject("ikonatryb", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap ikonaust
        {
            get
            {
                object obj = ResourceManager.GetObject("ikonaust", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap LeBitmapTwo
        {
            get
            {
                // Uses the key "le2"; LsBitmapTwo below follows the same pattern with "ls2".
                object obj = ResourceManager.GetObject("le2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Lock_Loop
        {
            get
            {
                object obj = ResourceManager.GetObject("Lock_Loop", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Loop_End_Fast
        {
            get
            {
                object obj = ResourceManager.GetObject("Loop_End_Fast", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Loop_Inputs
        {
            get
            {
                object obj = ResourceManager.GetObject("Loop_Inputs", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Loop_Outputs
        {
            get
            {
                object obj = ResourceManager.GetObject("Loop_Outputs", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Loop_Start_Fast
        {
            get
            {
                object obj = ResourceManager.GetObject("Loop_Start_Fast", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap LsBitmapTwo
        {
            get
            {
                object obj = ResourceManager.GetObject("ls2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap paramiko2
        {
            get
            {
                object obj = ResourceManager.GetObject("paramiko2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Run_Loop
        {
            get
            {
                object obj = ResourceManager.GetObject("Run_Loop", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Icon sdisabled
        {
            get
            {
                // This entry is read as an Icon, not a Bitmap. The cast type must match how the
                // resource was stored, as with stopdis and stopena below.
                object obj = ResourceManager.GetObject("sdisabled", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon senabled
        {
            get
            {
                object obj = ResourceManager.GetObject("senabled", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap stop20x20morph
        {
            get
            {
                object obj = ResourceManager.GetObject("stop20x20morph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Icon stopdis
        {
            get
            {
                object obj = ResourceManager.GetObject("stopdis", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Icon stopena
        {
            get
            {
                // Another Icon cast. senabled, sdisabled, stopena and stopdis are four separate
                // entries, each looked up by key on every read.
                object obj = ResourceManager.GetObject("stopena", resourceCulture);
                return ((global::System.Drawing.Icon)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap ustaw
        {
            get
            {
                object obj = ResourceManager.GetObject("ustaw", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap ustaw2
        {
            get
            {
                // Reads its own entry, "ustaw2", independent of ustaw above.
                object obj = ResourceManager.GetObject("ustaw2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap IkoBitmap16
        {
            get
            {
                // Declared last but looked up the same way, using the key "iko16" rather than the
                // property name.
                object obj = ResourceManager.GetObject("iko16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
