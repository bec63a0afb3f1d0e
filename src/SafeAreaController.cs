/*
 * Fits the SafeArea RectTransform to the rectangle from SafeAreaHelper.GetSafeArea once when the
 * module registers, by turning its pixel edges into normalized anchors and zeroing the offsets. It
 * also offers developer commands to toggle a debug overlay and show device model details.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT;
using Model = MT.Model;

public class SafeAreaController : Module
{
    [SceneObject("UIRoot/SafeArea")]
    private RectTransform safeAreaRect;

    [SceneObject("UIRoot/SafeArea/SafeAreaDebugCanvas")]
    private RectTransform debugCanvasRect;

    public override void OnRegistered()
    {
        this.debugCanvasRect.SetActive(false);

        UpdateSafeArea();
    }

    public override void OnUnregistering()
    {
        this.debugCanvasRect.SetActive(false);
    }

    [DevCommand("MT", "SafeArea 영역 표시 토글")]
    private void ToggleDebug()
    {
        this.debugCanvasRect.SetActive(!this.debugCanvasRect.GetActiveSelf());
    }

    [DevCommand("MT", "Device Model 정보 보기")]
    private IEnumerator ShowDeviceModel()
    {
        string debugString = string.Format("DeviceModel={0}\nDeviceName={1}\nDeviceType={2}",
                                            SystemInfo.deviceModel,
                                            SystemInfo.deviceName,
                                            SystemInfo.deviceType);

        yield return BasicDialog.Wait(debugString, Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
    }

    private void UpdateSafeArea()
    {
        Rect safeArea = SafeAreaHelper.GetSafeArea();
        // Pixel edges become 0..1 anchors, e.g. a safe area from x 132 to 2304 on a 2436-wide
        // screen gives anchor x 0.054 to 0.946; the zero offsets below then make the rect match
        // those anchors exactly.
        this.safeAreaRect.anchorMin = new Vector2(safeArea.xMin / Screen.width, safeArea.yMin / Screen.height);
        this.safeAreaRect.anchorMax = new Vector2(safeArea.xMax / Screen.width, safeArea.yMax / Screen.height);

        this.safeAreaRect.offsetMin = Vector2.zero;
        this.safeAreaRect.offsetMax = Vector2.zero;
    }
}
