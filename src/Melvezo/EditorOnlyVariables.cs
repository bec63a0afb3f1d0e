// 이런저런 변수들을 중앙에서 통일해서 관리하고자


using System;

namespace Melvezo
{
    /// <summary>
    /// Each property maps to a fixed key in EditorLocalPrefsAccess and has a default for when the
    /// key has never been written. Values therefore persist through that store rather than in
    /// memory.
    /// </summary>
    public class EditorOnlyVariables
    {
        private const string PREFNAME_PLAYMODE_STARTED_TIME = "PlayMode_StartedTime";
        public static DateTime PlaymodeStartedTime
        {
            // Returns DateTime.MinValue until a start time has been stored.
            get { return EditorLocalPrefsAccess.GetDateTime(PREFNAME_PLAYMODE_STARTED_TIME, DateTime.MinValue); }
            set { EditorLocalPrefsAccess.SetDateTime(PREFNAME_PLAYMODE_STARTED_TIME, value); }
        }

        private const string PREFNAME_WATCH_RUNTIME_ASSEMBLY_SOURCE = "WatchRuntimeAssemblySource";
        public static bool WatchRuntimeAssemblySource
        {
            // Defaults to true, unlike the asset bundle emulation flag, so watching is on until it
            // is turned off.
            get { return EditorLocalPrefsAccess.GetBool(PREFNAME_WATCH_RUNTIME_ASSEMBLY_SOURCE, true); }
            set { EditorLocalPrefsAccess.SetBool(PREFNAME_WATCH_RUNTIME_ASSEMBLY_SOURCE, value); }
        }

        private const string PREFNAME_DEVELOPER_NAME = "EditorVariable_DeveloperName";
        public static string DevelopName
        {
            // Returns an empty string until a name is stored.
            get { return EditorLocalPrefsAccess.GetString(PREFNAME_DEVELOPER_NAME, string.Empty); }
            set { EditorLocalPrefsAccess.SetString(PREFNAME_DEVELOPER_NAME, value); }
        }

        private const string PREFNAME_USE_ASSETBUNDLE_EMULATION = "EditorVariable_UseAssetBundleEmulation";
        public static bool UseAssetBundleEmulation
        {
            get { return EditorLocalPrefsAccess.GetBool(PREFNAME_USE_ASSETBUNDLE_EMULATION, false); }
            set { EditorLocalPrefsAccess.SetBool(PREFNAME_USE_ASSETBUNDLE_EMULATION, value); }
        }
    }
}
