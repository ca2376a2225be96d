/*
 * Gives the loop generator its name, nickname, description and Anemone Loops tab placement.
 */
namespace Anemone
{
    public partial class LoopGen
    {
        public LoopGen()
            : base("Loop Generator", "LoopGen", "Culls the branches of the loop number and hands each input's branches to its output.", "Anemone", "Anemone Loops")
        {
        }
    }
}
