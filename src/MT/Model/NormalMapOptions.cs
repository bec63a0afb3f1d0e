/*
 * Dev-editable lighting settings: a circular-movement flag, light X, Y and Z components, specular
 * R, G and B colour components, and specular intensity and shininess values.
 */
using UnityEngine;
using Melvezo;

namespace MT.Model {
    // 라이팅 테스트용 옵션
    [DevVariableGroup]
    public static class NormalMapOptions {
        /// <summary>
        /// 라이팅이 원운동 하면서 화면을 비춥니다
        /// </summary>
        public static bool MoveLightCircular;

        public static float LightX = 1.0f;
        public static float LightY = 1.0f;
        public static float LightZ = 1.0f;

        public static float SpecularColorR = 1.0f;
        public static float SpecularColorG = 1.0f;
        public static float SpecularColorB = 1.0f;
        public static float SpecularIntensity = 0.9f;
        public static float SpecularShiness = 1.5f;
    }
}
