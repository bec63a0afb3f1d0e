/*
 * Computes the screen rectangle that UI content should stay within, starting from Screen.safeArea
 * and adjusting it for a config test switch and for certain device models recognized through
 * SystemInfo.deviceModel. GetSafeArea checks those cases in a fixed order and returns the first
 * that applies.
 */
using UnityEngine;
using Melvezo;

public static class SafeAreaHelper
{
    /// <summary>
    /// Matches six exact model identifiers; any other value returns false.
    /// </summary>
    public static bool IsIphoneX()
    {
        //인식된 모델명을 체크
        if (SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6")
        { //iPhoneX_CDMA_global or iPhoneX_GSM_global

            return true;
        }
        else if (SystemInfo.deviceModel == "iPhone11,8" || SystemInfo.deviceModel == "iPhone11,2")
        { //iPhoneXR or iphoneXS
            return true;
        }
        else if (SystemInfo.deviceModel == "iPhone11,6" || SystemInfo.deviceModel == "iPhone11,4")
        { //iPhoneXS Max
            return true;
        }

        return false;
    }

    public static bool IsGalaxyS10FullScreen() //실제 18.5:9(2.0555) 비율이지만 19:9 기준으로 체크
    {
        // A matching model prefix is not enough: true only when width/height is approximately
        // 19/9, so the same device in another resolution or in portrait falls through.
        if (SystemInfo.deviceModel.StartsWith("samsung SM-G970") || SystemInfo.deviceModel.StartsWith("samsung SM-G973") || SystemInfo.deviceModel.StartsWith("samsung SM-G975"))
        {
            if (Mathf.Approximately((float)Screen.width / (float)Screen.height, 19f / 9f) == true)
                return true;
            else
                return false;
        }

        return false;
    }

    public static Rect GetSafeArea()
    {
        if (GameSystem.IsConfigOn("SafeAreaTest") == true)
        {
            // With the SafeAreaTest config on, device checks are skipped and a fixed inset of
            // about 5.4 percent of the width is cut from each side, at full height.
            return Rect.MinMaxRect(Screen.width * 0.0541f, 0f, Screen.width * 0.9458f, Screen.height);
        }

        if (IsIphoneX() == true)
        {
            // Only landscape is adjusted for these models; in portrait their model strings cannot
            // match the later prefix check, so Screen.safeArea is returned unchanged.
            if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
            {
                Rect rect = Screen.safeArea;

                // The system inset is widened by 40 px on each side, letting content reach partly
                // into the side margins.
                rect.xMin -= 40f;
                rect.xMax += 40f;
                rect.yMin = 0f; //홈버튼 영역 컨텐츠 꽉차게 사용

                return rect;
            }
        }

        if (IsGalaxyS10FullScreen() == true)
        {
            Rect rect = Screen.safeArea;
            // Five percent of the width is trimmed from both sides, e.g. 2280 px wide gives 114 px
            // each side.
            float p = Screen.width * 0.05f;
            rect.xMin += p;
            rect.xMax -= p;
            return rect;
        }

        return Screen.safeArea;
    }
}
