namespace MT.Model
{
    /// <summary>
    /// How AniGifOptions' margins are read: fractions of the screen, or pixels.
    /// </summary>
    public enum GifCaptureMode
    {
        Proportional,
        Pixel,
    }
}
