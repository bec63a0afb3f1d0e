using Melvezo;

/// <summary>
/// The developers' own modules, registered when the config's PersonalDev is on.
/// </summary>
public static class PersonalDev
{
    public static void RegisterDevModule()
    {
        GameSystem.RegisterModule(new SeldanexDevModule());
        GameSystem.RegisterModule(new SelvirenDevModule());
    }
}
