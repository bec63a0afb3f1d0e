// Stand-in for yasirkula's NativeCamera: camera access is granted, but this device has no camera (WebCamTexture.devices is empty).
public static class NativeCamera
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2,
    }

    public static Permission CheckPermission()
    {
        return Permission.Granted;
    }

    public static Permission RequestPermission()
    {
        return Permission.Granted;
    }

    public static void OpenSettings()
    {
    }
}
