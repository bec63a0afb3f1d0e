/*
 * Collects the inputs for building a DLL: source folders and files, preprocessor defines,
 * reference assemblies and three flags. The add methods either convert paths with ToPlatformPath
 * or resolve them against the project or its Library folder. They then store each entry through
 * AddIfNotExist, so repeated adds leave a single entry.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Melvezo
{
    public class DllBuilderSetting
    {
        public List<string> SourceFolders  = new List<string>();
        public List<string> SourceFiles    = new List<string>();
        public List<string> Defines        = new List<string>();
        public List<string> References     = new List<string>();
        public bool         GenerateInMemory = false;
        public bool         IncludeDebugInfomation = false;
        public bool         UseUnsafeCode = false;
        /// <summary>
        /// Assigning this field directly skips the path conversion that SetOutputPath applies.
        /// </summary>
        public string       OutputPath;

        public void SetOutputPath(string outputPath)
        {
            this.OutputPath = outputPath.ToPlatformPath();
        }

        public void AddSourceFolder(string sourceFolder)
        {
            this.SourceFolders.AddIfNotExist(sourceFolder.ToPlatformPath());
        }

        public void AddSourceFile(string sourceFile)
        {
            this.SourceFiles.AddIfNotExist(sourceFile.ToPlatformPath());
        }

        public void AddDefine(string define)
        {
            // Defines are symbols, not paths, so they are stored exactly as given.
            this.Defines.AddIfNotExist(define);
        }

        public void AddReference(string path)
        {
            this.References.AddIfNotExist(path.ToPlatformPath());
        }

        public void AddReferenceInEngine(string path)
        {
            Debug.LogWarning("DllBuilderSetting.AddReferenceInEngine(): Should only be called in Editor");
        }

        public void AddReferenceInProject(string path)
        {
            // Takes a project-relative path and stores the full path returned by
            // UnityPath.ProjectToFullPath.
            this.References.AddIfNotExist(UnityPath.ProjectToFullPath(path));
        }

        public void AddReferenceInLibrary(string path)
        {
            // Application.dataPath is the Assets folder, so going up one level reaches the
            // project's Library folder.
            var libPath = Path.Combine(Application.dataPath, "../Library");
            this.References.AddIfNotExist(UnityPath.PlatformCombine(libPath, path));
        }

        public void AddAllEngineReferences()
        {
        }

        public void AddAllSystemReferences()
        {
        }

        public void AddAllDomainReferences()
        {
        }
    }
}
