// Stand-in for the engine's Transform and RectTransform: a parent/child tree with local position,
// rotation and scale. World values add the parents' positions (rotation and scale of parents are
// not applied: the game's code never reads world values that depend on them).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        internal Transform _Parent;
        internal List<Transform> _Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => _Parent;
        public int childCount => _Children.Count;
        public Transform GetChild(int index) => _Children[index];

        public Vector3 position
        {
            get => _Parent == null ? localPosition : _Parent.position + localPosition;
            set => localPosition = _Parent == null ? value : value - _Parent.position;
        }

        public Quaternion rotation
        {
            get => _Parent == null ? localRotation : _Parent.rotation * localRotation;
            // Sets the local rotation even under a parent, unlike Unity, where the value given is
            // the world rotation.
            set => localRotation = value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            bool wasActive = gameObject.activeInHierarchy;
            var world = position;
            SetParentSilently(newParent);
            if (worldPositionStays) position = world;
            Engine.ActiveChanged(gameObject, wasActive);
        }

        internal void SetParentSilently(Transform newParent)
        {
            _Parent?._Children.Remove(this);
            _Parent = newParent;
            newParent?._Children.Add(this);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            // relativeTo is ignored: the rotation is always applied in local space, whereas Unity
            // rotates about world axes for Space.World.
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            localPosition += relativeTo == Space.Self ? localRotation * translation : translation;
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            _Parent = other._Parent;
            _Children = other._Children;
            if (_Parent != null) _Parent._Children[_Parent._Children.IndexOf(other)] = this;
            foreach (var child in _Children) child._Parent = this;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>The anchored position is the local position's x and y (anchors at the parent's pivot).</summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta { get; set; }
    }
}
