/*
 * Wraps any settings object for a property grid. Every descriptor query is forwarded to
 * TypeDescriptor for the wrapped instance, except that the property list replaces the descriptor
 * named OutputFolderDirectory with a FolderBrowserPropertyDescriptor built around it.
 * GetPropertyOwner returns the wrapped instance, so values the grid reads or sets go to that
 * object. The two derived classes add nothing and get the same behaviour, the folder substitution
 * included.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

using System;
using System.ComponentModel;

namespace AcadBlockExtractor_UI
{
    public class SetupElevPointMapMetadata : ICustomTypeDescriptor
    {
        private readonly object _instance;

        public SetupElevPointMapMetadata(object instance)
        {
            _instance = instance;
        }
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(_instance);
        }
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(_instance);
        }
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(_instance);
        }
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(_instance);
        }
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(_instance);
        }
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(_instance);
        }
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(_instance, editorBaseType);
        }
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(_instance, attributes);
        }
        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(_instance);
        }
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return _instance;
        }
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Starts empty and is filled in the wrapped object's property order; all properties
            // except OutputFolderDirectory pass through unchanged.
            PropertyDescriptorCollection props = new PropertyDescriptorCollection(null);
            try
            {
                PropertyDescriptorCollection ps = TypeDescriptor.GetProperties(_instance, attributes);
                foreach (PropertyDescriptor pd in ps)
                {
                    if (pd.Name == "OutputFolderDirectory")
                    {
                        props.Add(new FolderBrowserPropertyDescriptor(pd));
                    }
                    else
                    {
                        props.Add(pd);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // On failure the user is alerted and the properties gathered before the exception
                // are still returned, possibly none at all.
                Application.ShowAlertDialog("Error: " + ex.Message);
            }

            return props;
        }
        public PropertyDescriptorCollection GetProperties()
        {
            // Passing null applies no attribute filter, so the full property list of the wrapped
            // object is built.
            return GetProperties(null);
        }
    }

    /// <summary>
    /// The same property-grid wrapper, for the extraction-output and model-cleanup settings.
    /// </summary>
    public class SetupMetaData_ExtractOutput(object instance) : SetupElevPointMapMetadata(instance);

    /// <summary>
    /// The same property-grid wrapper, for the robotic layout settings.
    /// </summary>
    public class SetupRloPrepMetadata(object instance) : SetupElevPointMapMetadata(instance);

}
