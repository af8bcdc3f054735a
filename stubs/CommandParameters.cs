// Stand-in for the host CAD's API: a command's description and the base of panel forms.
using System.Drawing;

namespace TFlex.Command
{
    public class CommandParameters
    {
        public string Prompt { get; set; }

        public string Description { get; set; }

        public Icon SmallIcon { get; set; }

        public Icon LargeIcon { get; set; }
    }

    public abstract class PropertiesWindowFormBase
    {
    }
}
