// Stand-in for the File Browser asset (not its code): the folder dialog prints its title and reads
// the chosen folder from the console device's next input line.
using UnityStandIn;

namespace Crosstales.FB
{
    public static class FileBrowser
    {
        public static string OpenSingleFolder(string title, string directory = "")
        {
            return ConsoleDevice.Prompt(title);
        }
    }
}
