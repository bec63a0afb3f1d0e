/*
 * Draws the 2D camera's image through a grayscale material tinted by the material colour, and
 * fades that colour's alpha in or out. The static members look up the registered module and do
 * nothing, or return false or clear, when none is found. Activate enables the render hook and
 * starts a fade; Deactive fades alpha to zero, after which the fade coroutine disables the hook
 * and clears the active flag. Starting any fade cancels the one already running.
 */
using Melvezo;
using UnityEngine;

public class GrayScaleEffector : Module
{
    [SceneObject("2DRoot/Camera")]
    Camera camera;
    Material mat;
    /// <summary>
    /// True from an activation until a fade ends with near-zero alpha; Deactive does nothing while
    /// it is false.
    /// </summary>
    bool active;
    Chore fadeChore;

    public static bool IsActivated
    {
        get
        {
            var mod = GameSystem.FindModule<GrayScaleEffector>();
            if (mod == null) return false;
            return mod.active;
        }
    }

    public static Color CurrentColor
    {
        get
        {
            var mod = GameSystem.FindModule<GrayScaleEffector>();
            if (mod == null) return Color.clear;
            return mod.mat.color;
        }
    }

    public override void OnRegistered()
    {
        mat = MaterialEx.Instantiate("FX/Mat_FsGrayScale");
    }

    public override void OnUnregistering()
    {
        Smart.Cleanup(ref mat);
    }

    public static void Activate(Color color, float duration = 0f, float delay = 0f)
    {
        var mod = GameSystem.FindModule<GrayScaleEffector>();
        if (mod == null) return;
        mod.DoActivate(color, duration, delay);
    }

    public static void Deactive(float duration = 0f, float delay = 0f)
    {
        var mod = GameSystem.FindModule<GrayScaleEffector>();
        if (mod == null) return;
        mod.DoDeactive(duration, delay);
    }

    /// <summary>
    /// The fade lerps from the current colour, e.g. with a duration of 2 and 0.5 s elapsed, t is
    /// 0.25; the loop ends once t reaches 1, so the last value is exactly toColor.
    /// </summary>
    System.Collections.IEnumerator FadeChore(Color toColor, float duration, float delay)
    {
        var fromColor = mat.color;

        // When both colours are fully transparent, the delay and the fade are skipped, but the
        // disable check still runs.
        if (fromColor.a > 0 || toColor.a > 0)
        {
            if (delay > 0) yield return WaitFor.Seconds(delay);

            // Without a duration the color is set at once, and the disable check below still runs.
            if (duration <= 0)
            {
                mat.color = toColor;
            }
            else
            {
                var startTime = TimeEx.Time;
                var t = 0.0f;

                while (t < 1)
                {
                    t = Mathf.Clamp01((TimeEx.Time - startTime) / duration);
                    mat.color = Color.Lerp(fromColor, toColor, t);
                    yield return WaitFor.Update();
                }
            }
        }

        // Any alpha below 0.001 counts as off, so the render hook is released.
        if (toColor.a < 0.001f)
        {
            RenderImageAssistant.Disable(camera);
            active = false;
        }
    }

    [Handler]
    void Handler(RenderImageAssistant.Rendered msg)
    {
        // Called for each rendered frame while the hook is enabled, so every frame passes through
        // the material.
        mat.SetTexture("_MainTex", msg.Source);
        mat.SetPass(0);
        Graphics.Blit(msg.Source, msg.Dest, mat);
    }

    void DoActivate(Color color, float duration, float delay = 0f)
    {
        // A fresh activation starts from the target colour at alpha 0, so it fades in; if already
        // active, the fade continues from the current colour.
        if (!active)
        {
            var startColor = color;
            startColor.a = 0;
            mat.color = startColor;
        }

        RenderImageAssistant.Enable(camera, this);
        active = true;

        fadeChore?.Cancel();
        fadeChore = Chore.Execute(FadeChore, color, duration, delay);
    }

    void DoDeactive(float duration, float delay = 0f)
    {
        if (!active) return;

        // Only alpha goes to zero; RGB is kept so the tint does not shift while fading out.
        var color = mat.color;
        color.a = 0;

        fadeChore?.Cancel();
        fadeChore = Chore.Execute(FadeChore, color, duration, delay);
    }
}
