/*
 * Answers questions about where the code is running. Runtime checks read Unity's
 * Application.platform or SystemInfo.graphicsDeviceType on each access, while the IsFor*,
 * threading, backend and build flags return fixed values no matter what device runs the code. Kind
 * turns the runtime platform into a PlatformKind.
 */
using Toy;
namespace Melvezo {
	public class UnityPlatform {
		public static bool IsEditor                 => UnityEngine.Application.isEditor;
		/// <summary>
		/// True for any non-editor runtime, including Android, iOS and WebGL, not only desktop
		/// players.
		/// </summary>
		public static bool IsPlayer                 => !UnityEngine.Application.isEditor;
		public static bool IsWindowsEditor          => UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor;
		public static bool IsMacEditor              => UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor;

		public static bool IsWindows                => UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsPlayer;
		public static bool IsMac                    => UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer;
		/// <summary>
		/// Counts only the Windows and Mac player values, so running in either editor gives false.
		/// </summary>
		public static bool IsStandalone             => IsWindows || IsMac;
		public static bool IsAndroid                => UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android;
		public static bool IsIOS                    => UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer;
		/// <summary>
		/// These IsFor* values are constants rather than runtime checks: only IsForAndroid is true,
		/// so IsForPC stays false even inside the Windows editor.
		/// </summary>
		public static bool IsForWindows             => false;
		public static bool IsForOSX                 => false;
		public static bool IsForPC                  => IsForWindows || IsForOSX;
		public static bool IsForIOS                 => false;
		public static bool IsForAndroid             => true;
		public static bool IsForWebGL               => false;

		/// <summary>
		/// Editor and player of one OS share a kind, e.g. WindowsEditor and WindowsPlayer both give
		/// Windows. Unlisted platforms such as Linux give Etc.
		/// </summary>
		public static PlatformKind Kind {
			get {
				switch (UnityEngine.Application.platform) {
					case UnityEngine.RuntimePlatform.OSXEditor:
					case UnityEngine.RuntimePlatform.OSXPlayer:
						return PlatformKind.OSX;
					case UnityEngine.RuntimePlatform.WindowsEditor:
					case UnityEngine.RuntimePlatform.WindowsPlayer:
						return PlatformKind.Windows;
					case UnityEngine.RuntimePlatform.Android:
						return PlatformKind.Android;
					case UnityEngine.RuntimePlatform.IPhonePlayer:
						return PlatformKind.IOS;
					case UnityEngine.RuntimePlatform.WebGLPlayer:
						return PlatformKind.WebGL;
					default:
						return PlatformKind.Etc;
				}
			}
		}

		public static bool IsThreadSupported        => true;
		public static string Backend                => "Mono";
		/// <summary>
		/// Backend is fixed to "Mono", so this comparison is always false.
		/// </summary>
		public static bool IsAOT                    => Backend == "IL2CPP";
		public static bool IsRequiredGenericReificaton  => false;
		
		public static bool IsCloudBuilt             => false;
		/// <summary>
		/// True for OpenGL ES 2, OpenGL ES 3 or desktop OpenGL Core. Any other device type, such as
		/// Vulkan, Metal or Direct3D, gives false.
		/// </summary>
		public static bool IsOpenGL                 => 	UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2 ||
														UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES3 ||
														UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore;
	}
}
