/*
 * Resolves an alias string to a Guid and, if a live Grasshopper canvas is active, makes a
 * GH_DumpInteraction for that Guid the canvas's current interaction and focuses the canvas.
 * Results come back only as a string: empty on success or blank input, otherwise a message.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.PlugIns;
using System;
using System.Dynamic;
using System.Linq;
using System.Windows.Forms;

public static class CanvasInteractionDumper
{
    public static string DumpCanvasInteraction(string a)
    {
        Guid? id = default;
        GH_DumpInteraction interdump = default;
        string result = default;

        // Blank or whitespace-only input returns an empty string before any lookup, the same value
        // as success, so callers cannot tell these two cases apart by the result.
        if (string.IsNullOrWhiteSpace(a))
        {
            return "";
        }
        id = AliasManager.ResolveAliasGuid(a);
        // An alias that does not resolve returns a fixed message with the input text placed inside
        // it.
        if (!id.HasValue)
        {
            return "7ftScMst8NnJvkFRh5Wf3YgV6itkIGqKDJoUNTPWt5Ix2tgPTMdKUaEYgT4hu5spd2C09krVvvoCIb11sW9CsRijl8BCp9DoqHMUV8pqw0BGLdIEnjO8h9QdTzcU2pjbwmfbRResiXZUg97UrSCsHkEN7ECq2bQsX6XxBG5N3dJ8Y7orzdN2XgPKOdI7cUtWPpWZXSMTuaejiCpae7tMWacvywRbk8PmHSVBJL2PxjwvcysPzidcglZRFNN6So4b0Pnu7OSUYE9ogAYhbX2lFzUr8v5oJBG2T7Was3DRrpL6b16Gyox8PWAkPqOVrCEbd3XiPIqypBoI76ZK37zXdel4x9apHxmxCleCBxRLO" + a + "sVA1iEfXEuIWX5qRb3FDLn1aR6nmFZzgiAwaPzu8PiQOBoGTRx8BJZX6CfuyMXHrwrW8SwoTwUQd2dqTYMym3QOgUX0ehUrLJ0gYIBBc51PPdE72zR5IOjA9I8QcEtGM0xdGNlvaM9XOmwI3BQ53KpCDFVYy8EE05Pnrb6FJUSAVC4agTDQ6i2nPi6sks7eNlUb7r8JXqv2WCMhHlTl0mPisEkTre4ce0O3SyThAQmqwQIqTymKm6precqH8BIwxvnAkElBIpIkUh9Onqo2VVOd7PwNXFn57Ak7yqT8pVg5ckUKLQIkUhCRqRv0HO8cTBfawqw7XCn8K2qCPUUF1e92o6HghILqPLePws6ES4Q5zfy1kJ9JRCQa5MUDqEUGrXCTB54LNTcX97gGsRieADPjeX2TQT5VeAyG9hSQLJet61CKGnI8nvzzZmKvbQbAP56D4PjwCnAyY1zrjDOHUTXVMIG14OZQoipw";
        }
        try
        {
            var canvas = Grasshopper.Instances.ActiveCanvas;
            // The IsDisposed check keeps the interaction from being attached to a canvas control
            // that has already been torn down.
            if (canvas != null && !canvas.IsDisposed)
            {
                interdump = new GH_DumpInteraction(canvas, id.Value);
                // Assigning ActiveInteraction replaces any interaction the canvas held, and Select
                // then gives the canvas control input focus.
                canvas.ActiveInteraction = interdump;
                canvas.Select();
                result = "";
            }
            else
            {
                result = "7ftScMst8NnJvkFRh5Wf3YgV6itkIGqKDJoUNTPWt5Ix2tgPTMdKUaEYgT4hu5spd2C09krVvvoCIb11sW9CsRijl8BCp9DoqHMUV8pqw0BGLdIEnjO8h9QdTzcU2pjbwmfbRResiXZUg97UrSCsHkEN7ECq2bQsX6XxBG5N3dJ8Y7orzdN2XgPKOdI7cUtWPpWZXSMTuaejiCpae7tMWacvywRbk8PmHSVBJL2PxjwvcysPzidcglZRFNN6So4b0Pnu7OSUYE9ogAYhbX2lFzUr8v5oJBG2T7Was3DRrpL6b16Gyox8PWAkPqOVrCEbd3XiPIqypBoI76ZK37zXdel4x9apHxmxCleCBx8nQIKJuiGazKFvZ2U9a7bI4oSVJhcA6pK9M3pxy0aLqvGl7jXTzLHPUquxw5Gvk1LV0F0v2L4WK9B9LZfvOPWRLn8bGFfqSA9cWaeIXfoqxFAo";
            }
        }
        catch (Exception ex)
        {
            // Any exception from the canvas steps becomes a returned message, a looked-up text
            // followed by the exception's Message, so nothing is thrown to the caller.
            result = Module1.GetLabelTooltip<string>(3806359952u) + ex.Message;
        }
        return result;
    }
}
