// Stand-in for Unity's Transform and RectTransform: a parent/children tree with translation only (a world
// position is the parent's plus the local one; no parent rotation or scale), Euler angles, sizeDelta and rect.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World }

    public class Transform : Component, IEnumerable
    {
        internal Transform up;
        internal readonly List<Transform> kids = new List<Transform>();
        public Vector3 localPosition, localEulerAngles;

        public Transform parent => up;
        public int childCount => kids.Count;
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public Vector3 position
        {
            get => up == null ? localPosition : up.position + localPosition;
            set => localPosition = up == null ? value : value - up.position;
        }

        public Vector3 eulerAngles => Wrap(up == null ? localEulerAngles : up.eulerAngles + localEulerAngles);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) =>
            localEulerAngles = Wrap(localEulerAngles + new Vector3(xAngle, yAngle, zAngle));

        static float Wrap(float a) => (a % 360 + 360) % 360;
        static Vector3 Wrap(Vector3 v) => new Vector3(Wrap(v.x), Wrap(v.y), Wrap(v.z));

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            var pos = position;
            bool was = go.Live;
            up?.kids.Remove(this);
            up = parent;
            parent?.kids.Add(this);
            if (worldPositionStays) position = pos;
            if (go.Live != was) Engine.Activate(go, !was);
        }
    }

    // Every GameObject's transform is one; rect is centred on the pivot (0.5, 0.5).
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
