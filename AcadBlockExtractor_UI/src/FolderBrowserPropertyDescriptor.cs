using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace AcadBlockExtractor_UI
{
    /// <summary>
    /// Passes every call to the wrapped property's descriptor, and adds an editor attribute that
    /// marks the property as a folder, so the property grid edits it with a folder browser.
    /// </summary>
    public class FolderBrowserPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor _inner;

        public FolderBrowserPropertyDescriptor(PropertyDescriptor inner)
            : base(inner, new Attribute[] { new EditorAttribute(typeof(FolderNameEditor), typeof(UITypeEditor)) })
        {
            _inner = inner;
        }

        public override Type ComponentType => _inner.ComponentType;
        public override bool IsReadOnly => _inner.IsReadOnly;
        public override Type PropertyType => _inner.PropertyType;
        public override bool CanResetValue(object component) => _inner.CanResetValue(component);
        public override object GetValue(object component) => _inner.GetValue(component);
        public override void ResetValue(object component) => _inner.ResetValue(component);
        public override void SetValue(object component, object value) => _inner.SetValue(component, value);
        public override bool ShouldSerializeValue(object component) => _inner.ShouldSerializeValue(component);
    }
}
