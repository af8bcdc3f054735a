/*
 * Builds the T-FLEX CommandParameters for the plugin's three UI commands, each with a prompt, a
 * description and an icon loaded from the assembly's Icons resources. Every call creates a new
 * parameters object and loads its icon again, so callers never share an instance.
 */
using System.Drawing;
using TFlex.Command;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Commands
{
    internal static class UICommandFactory
    {
        public static CommandParameters CreateImportCommand()
        {
            CommandParameters output = new CommandParameters() { Prompt = "EvdaRen Export" };
            // One loaded Icon is reused for both SmallIcon and LargeIcon rather than being loaded
            // twice.
            Icon icon = ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "fj.ico");
            output.SmallIcon = icon;
            output.LargeIcon = icon;
            output.Description = "EvdaRen Export Command";
            return output;
        }

        public static CommandParameters CreateProxyTestCommand()
        {
            CommandParameters output = new CommandParameters() { Prompt = "ProxyTest" };
            Icon icon = ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "fj.ico");
            output.SmallIcon = icon;
            output.LargeIcon = icon;
            output.Description = "EvdaRen Export Command";
            return output;
        }

        public static CommandParameters CreateShowFloatingWindowCommand()
        {
            CommandParameters output = new CommandParameters() { Prompt = "Fenster anzeigen" };
            // This command alone uses fj_win.ico; the other two commands share fj.ico.
            Icon icon = ResourceLoader.LoadIcon("WELBETOR.Plugins.Intergration.EvdaRen", "Icons", "fj_win.ico");
            output.SmallIcon = icon;
            output.LargeIcon = icon;
            output.Description = "EvdaRen Intergration Fenster anzeigen";
            return output;
        }
    }
}
