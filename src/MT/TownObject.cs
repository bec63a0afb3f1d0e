using UnityEngine;
using MT.Model;

namespace MT
{
    /// <summary>
    /// Serializable description of one placed town object: CreateObject builds it under a parent,
    /// ExtractData reads it back from a scene object.
    /// </summary>
    public abstract class TownObject
    {
        // 원본 에디터에 배치되어 있던 이름 (외부에서 참조하기 위함)
        public string Name;

        // 해당 타운 오브젝트의 원본 경로 이름 (역추적 리소스 식별 및 참조용)
        public string ResourceName;

        // Local Position
        public Vector3 Position;

        // Local Rotation
        public Quaternion Rotation;

        // Local Scale
        public Vector3 Scale;

        public abstract object CreateObject(GameObject parent);
        public abstract void ExtractData(GameObject gameObject);


        /// <summary>
        /// Writes local values, so the result depends on the parent the object sits under.
        /// </summary>
        public virtual void ApplyTransform(GameObject gameObject)
        {
            gameObject.transform.localPosition = Position;
            gameObject.transform.localRotation = Rotation;
            gameObject.transform.localScale = Scale;
        }

        public virtual void ExtractTransform(GameObject gameObject)
        {
            Position = gameObject.transform.localPosition;
            Rotation = gameObject.transform.localRotation;
            Scale = gameObject.transform.localScale;
        }
    }
}
