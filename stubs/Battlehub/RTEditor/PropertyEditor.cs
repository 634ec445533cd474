// Stand-in for Battlehub's PropertyEditor<T>: an inspector row bound to one member (property or field) of its target
// objects: reads the value into its control (Reload) and writes an edited value to every target (SetValue).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public class PropertyEditor<T> : MonoBehaviour
    {
        private object[] targets = new object[0];
        private object[] accessors = new object[0];
        private PropertyEditorCallback valueChanged;

        public object Target => targets.Length > 0 ? targets[0] : null;
        public object[] Targets => targets;
        public object Accessor => accessors.Length > 0 ? accessors[0] : null;
        public MemberInfo MemberInfo { get; private set; }
        public string Label { get; private set; }

        protected virtual void Awake() { AwakeOverride(); }

        protected virtual void AwakeOverride() { }

        protected virtual void Update() { }

        public void Init(object target, object accessor, MemberInfo memberInfo, Action<object, object> eraseTargetCallback = null, string label = null,
            PropertyEditorCallback valueChangingCallback = null, PropertyEditorCallback valueChangedCallback = null, PropertyEditorCallback endEditCallback = null, bool enableUndo = true,
            object childDescriptors = null, object a10 = null, object a11 = null, object a12 = null, object a13 = null, object a14 = null)
        {
            valueChanged = valueChangedCallback;
            InitOverride(target as object[] ?? new[] { target }, accessor as object[] ?? new[] { accessor }, memberInfo, eraseTargetCallback, label);
        }

        public void Init(object target, MemberInfo memberInfo, string label = null, bool enableUndo = true, object a4 = null, object a5 = null,
            object a6 = null, object a7 = null, object a8 = null, object a9 = null, object a10 = null, object a11 = null, object a12 = null)
        {
            object[] t = target as object[] ?? (target is System.Collections.IEnumerable e && !(target is string) ? e.Cast<object>().ToArray() : new[] { target });
            InitOverride(t, t, memberInfo, null, label);
        }

        public virtual void InitOverride(object[] targets, object[] accessors, MemberInfo memberInfo, Action<object, object> eraseTargetCallback = null, string label = null)
        {
            this.targets = targets ?? new object[0];
            this.accessors = accessors ?? this.targets;
            MemberInfo = memberInfo;
            Label = label ?? memberInfo?.Name;
            Reload();
        }

        private Type MemberType => MemberInfo is PropertyInfo p ? p.PropertyType : (MemberInfo as FieldInfo)?.FieldType;

        private object Read(object accessor) =>
            MemberInfo is PropertyInfo p ? p.GetValue(accessor, null) : (MemberInfo as FieldInfo)?.GetValue(accessor);

        protected object GetRawValue() => Accessor == null || MemberInfo == null ? null : Read(Accessor);

        public T GetValue(int index = -1)
        {
            object v = GetRawValue();
            if (v == null) return default(T);
            if (v is T t) return t;
            return (T)Convert.ChangeType(v, typeof(T));
        }

        public bool HasMixedValues() => accessors.Length > 1 && accessors.Select(a => Read(a)).Distinct().Count() > 1;

        /// <summary>Writes the value to the member of every target, converted to the member's type.</summary>
        public virtual void SetValue(T value, int index = -1)
        {
            Type type = MemberType;
            object v = type == null || value == null || type.IsInstanceOfType(value) ? (object)value
                : type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
            foreach (object accessor in accessors)
            {
                if (MemberInfo is PropertyInfo p) p.SetValue(accessor, v, null);
                else (MemberInfo as FieldInfo)?.SetValue(accessor, v);
            }
            Reload();
            valueChanged?.Invoke();
        }

        /// <summary>Shows the member's current value in the control.</summary>
        public virtual void Reload(bool force = false) { }
    }
}
