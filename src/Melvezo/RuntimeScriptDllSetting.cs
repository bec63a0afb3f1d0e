/*
 * Turns the asset folder into a full path, uses it as the source folder and writes the output to
 * .Build/RuntimeScript.dll inside it.
 */
namespace Melvezo
{
    public class RuntimeScriptDllSetting : DllBuilderSetting
    {
        public RuntimeScriptDllSetting(string rtScriptPath)
        {
            string rtFullPath = UnityPath.AssetToFullPath(rtScriptPath);
            AddSourceFolder(rtFullPath);
            SetOutputPath(UnityPath.PlatformCombine(rtFullPath, ".Build/RuntimeScript.dll"));
        }
    }
}
