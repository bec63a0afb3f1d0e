namespace Melvezo
{
    /// <summary>
    /// A DLC's name and its local folder.
    /// </summary>
    public class DLCDef
    {
        public string Name;
        public string Path;
    }
}
