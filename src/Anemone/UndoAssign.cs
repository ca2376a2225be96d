using Grasshopper.Kernel;

namespace Anemone
{
    public partial class UndoAssign
    {
        /// <summary>The record holds no state, so undoing and redoing it change nothing.</summary>
        public void Undo(GH_Document doc)
        {
        }

        public void Redo(GH_Document doc)
        {
        }
    }
}
