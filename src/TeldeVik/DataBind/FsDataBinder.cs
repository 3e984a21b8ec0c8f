/*
 * Keeps properties of an FsBindModel in sync with Unity UI controls, finding properties by name
 * through reflection. Each Bind overload serves one control type: for FromObject or TwoWay it
 * copies the current value to the control and subscribes to the model's PropertyChanged, filtered
 * by property name. For FromUI or TwoWay it adds an onValueChanged listener that converts the
 * control's value and writes it to the property. Every subscription is recorded, so ClearBindings
 * can detach them; calling it before binding again keeps handlers from doubling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TeldeVik.Math;

namespace TeldeVik.DataBind
{
    /// <summary>
    /// This can bind properties of type string, float and UI.Toggle or UI.ToggleGroup to UI.Text, UI.Slider or UI.InputField in order
    /// to keep them synchronized. It can automatically bind specific FsBindModel-properties to UI elements to their
    /// OnValueChanged or OnValueUpdated UnityActions to make them fully synchronized.
    /// </summary>
    public class FsDataBinder<T> where T : FsBindModel
    {
        /// <summary>
        /// Instance every handler reads from and writes to; when null, each Bind call returns
        /// without doing anything.
        /// </summary>
        protected T bindModel;
        /// <summary>
        /// Always typeof(T), not the runtime type of bindModel, so bound names must be properties
        /// declared on T or its bases.
        /// </summary>
        protected Type bindModelType;

        /// <summary>
        /// Use event handlers to remove them on ClearBindings.
        /// </summary>
        List<PropertyChangedEventHandler> propertyChangedEventHandlers;
        List<UnityAction> uiEventHandlers;
        /// <summary>
        /// Maps a listener argument type (string, float or bool) to a List of UnityAction of that
        /// type, held as object because one dictionary cannot hold differently typed lists;
        /// RemoveUiEventHandlers casts it back.
        /// </summary>
        Dictionary<Type, object> uiEventHandlersT0;

        /// <summary>
        /// Distinct UnityEvents that received listeners, walked by ClearBindings to remove them.
        /// </summary>
        List<UnityEventBase> uiEventBaseList;

        /// <summary>
        /// Initializes the FsDataBinder.
        /// </summary>
        /// <param name="bindModel">An instance of a class deriving from FsBindModel.</param>
        public FsDataBinder(T bindModel)
        {
            // A null model is accepted here; BindModelIsValid then turns every Bind into a no-op.
            this.bindModel = bindModel;
            bindModelType = typeof(T);

            propertyChangedEventHandlers = new List<PropertyChangedEventHandler>();
            uiEventHandlersT0 = new Dictionary<Type, object>();

            uiEventBaseList = new List<UnityEventBase>();
        }

        private bool BindModelIsValid()
        {
            if (bindModel == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Bind property of type string to UI.Text component.
        /// </summary>
        public void Bind(string propertyName, Text label, FsBindDirection dir)
        {
            if (!BindModelIsValid())
            {
                return;
            }

            // propertyName must name a public property of T; otherwise propertyInfo is null and
            // the calls on it below throw.
            PropertyInfo propertyInfo = bindModelType.GetProperty(propertyName);

            // Text has no input event, so only the model-to-UI direction applies and a FromUI
            // binding does nothing.
            if (DirectionFromObject(dir))
            {
                label.text = GetPropertyValueAsString(propertyInfo);

                // All handlers fire on every PropertyChanged of the model, so the name check keeps
                // each one to its own property.
                PropertyChangedEventHandler propertyChangedEventHandler = (object s, PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName == propertyName)
                    {
                        label.text = GetPropertyValueAsString(propertyInfo);
                    }
                };

                AddPropertyChangedEventHandler(propertyChangedEventHandler);
            }
        }

        /// <summary>
        /// Bind InputField to properties that can be converted from and to string (basically all).
        /// Will be updated to match property content when it's changed.
        /// Will try to convert given value to property type on input and update the property.
        /// </summary>
        public void Bind(string propertyName, InputField inputField, FsBindDirection dir)
        {
            if (!BindModelIsValid())
            {
                return;
            }

            PropertyInfo propertyInfo = bindModelType.GetProperty(propertyName);
            // Shared by both closures below: it is true while the UI listener writes the property,
            // so the PropertyChanged handler does not write text back into the field being edited.
            bool settingFromUI = false;

            if (DirectionFromObject(dir))
            {
                SetInputFieldValue(inputField, propertyInfo);

                PropertyChangedEventHandler propertyChangedEventHandler = (object s, PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName == propertyName && !settingFromUI)
                    {
                        SetInputFieldValue(inputField, propertyInfo);
                    }
                };

                AddPropertyChangedEventHandler(propertyChangedEventHandler);
            }

            if (DirectionFromUI(dir))
            {
                UnityAction<string> unityAction = delegate (string value)
                {
                    settingFromUI = true;
                    try
                    {
                        // An emptied field on a type MathHelper.IsNumericType reports as numeric
                        // becomes 0 rather than a conversion error, e.g. clearing "42" on an int
                        // property sets it to 0.
                        if (string.IsNullOrEmpty(value) && MathHelper.IsNumericType(propertyInfo.PropertyType))
                        {
                            value = "0";
                        }
                        // The type's converter parses the text, e.g. "3.5" for a float; text it
                        // cannot parse throws, is logged below, and leaves the property unchanged.
                        object propertyValue = System.ComponentModel.TypeDescriptor.GetConverter(propertyInfo.PropertyType).ConvertFromString(value);
                        propertyInfo.SetValue(bindModel, propertyValue, null);
                    }
                    catch (Exception)
                    {
                        Debug.LogError("Could not convert value '" + value + "' to type " + propertyInfo.PropertyType);
                    }
                    // Reset after the catch, so a failed conversion does not keep later model
                    // updates from reaching the field.
                    settingFromUI = false;
                };

                inputField.onValueChanged.AddListener(unityAction);

                // The event and its handler are stored separately; ClearBindings pairs them again
                // by argument type.
                AddUiEventBase(inputField.onValueChanged);
                AddUiEventHandler(unityAction);
            }
        }

        private void SetInputFieldValue(InputField inputField, PropertyInfo propertyInfo)
        {
            inputField.text = GetPropertyValueAsString(propertyInfo);
        }

        /// <summary>
        /// Bind Slider to properties of type float or int.
        /// Will be updated to match property content when it's changed.
        /// Will update property to match slider value when slider value is changed.
        /// </summary>
        public void Bind(string propertyName, Slider slider, FsBindDirection dir)
        {
            if (!BindModelIsValid())
            {
                return;
            }

            PropertyInfo propertyInfo = bindModelType.GetProperty(propertyName);

            if (DirectionFromObject(dir))
            {
                SetSliderValue(slider, propertyInfo);

                PropertyChangedEventHandler propertyChangedEventHandler = (object s, PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName == propertyName)
                    {
                        SetSliderValue(slider, propertyInfo);
                    }
                };

                AddPropertyChangedEventHandler(propertyChangedEventHandler);
            }

            if (DirectionFromUI(dir))
            {
                UnityAction<float> unityAction = (float value) =>
                {
                    try
                    {
                        // Convert.ChangeType turns the slider's float into the property type,
                        // rounding for integers, e.g. 2.6 on an int property stores 3; types it
                        // cannot convert to are logged.
                        object propertyValue = Convert.ChangeType(value, propertyInfo.PropertyType);
                        propertyInfo.SetValue(bindModel, propertyValue, null);
                    }
                    catch (Exception)
                    {
                        Debug.LogError("Could not convert value '" + value + "' to type " + propertyInfo.PropertyType);
                    }
                };

                slider.onValueChanged.AddListener(unityAction);
                AddUiEventBase(slider.onValueChanged);
                AddUiEventHandler(unityAction);
            }
        }

        private void SetSliderValue(Slider slider, PropertyInfo propertyInfo)
        {
            slider.value = GetPropertyValueAsFloat(propertyInfo);
        }

        /// <summary>
        /// Bind Toggle to properties of type bool.
        /// Will be updated to match property content when it's changed.
        /// Will be set to isOn and flip property state when clicked.
        /// </summary>
        public void Bind(string propertyName, Toggle toggle, FsBindDirection dir)
        {
            if (!BindModelIsValid())
            {
                return;
            }

            PropertyInfo propertyInfo = bindModelType.GetProperty(propertyName);

            if (DirectionFromObject(dir))
            {
                SetToggleValue(toggle, propertyInfo);

                PropertyChangedEventHandler propertyChangedEventHandler = (object s, PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName == propertyName)
                    {
                        SetToggleValue(toggle, propertyInfo);
                    }
                };

                AddPropertyChangedEventHandler(propertyChangedEventHandler);
            }

            if (DirectionFromUI(dir))
            {
                UnityAction<bool> unityAction = (bool value) =>
                {
                    // No conversion or catch here: the property must accept a bool, or SetValue
                    // throws.
                    propertyInfo.SetValue(bindModel, value, null);
                };

                toggle.onValueChanged.AddListener(unityAction);

                AddUiEventBase(toggle.onValueChanged);
                AddUiEventHandler(unityAction);
            }
        }

        private void SetToggleValue(Toggle toggle, PropertyInfo propertyInfo)
        {
            toggle.isOn = GetPropertyValueAsBool(propertyInfo);
        }

        /// <summary>
        /// Bind Toggle in ToggleGroup to properties of type int or Enum.
        /// Will try to convert enum type to int with ToString and Parse.
        /// </summary>
        public void Bind(string propertyName, ToggleGroup toggleGroup, FsBindDirection dir)
        {
            if (!BindModelIsValid())
            {
                return;
            }

            PropertyInfo propertyInfo = bindModelType.GetProperty(propertyName);
            // Toggles are collected once at bind time, so toggles added to the group later are not
            // bound.
            Toggle[] toggles = toggleGroup.GetComponentsInChildren<Toggle>();
            bool propertyIsEnum = propertyInfo.PropertyType.IsEnum;

            if (DirectionFromObject(dir))
            {
                SetToggleGroupValue(toggles, propertyInfo);

                PropertyChangedEventHandler propertyChangedEventHandler = (object s, PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName == propertyName)
                    {
                        SetToggleGroupValue(toggles, propertyInfo);
                    }
                };

                AddPropertyChangedEventHandler(propertyChangedEventHandler);
            }

            if (DirectionFromUI(dir))
            {
                for (int i = 0; i < toggles.Length; i++)
                {
                    Toggle toggle = toggles[i];
                    // Each toggle's name is the value it stands for: an enum member name or an
                    // integer string such as "2". Only the toggle being switched on writes the
                    // property; switching off is ignored. toggle is declared inside the loop, so
                    // each closure keeps its own.
                    UnityAction<bool> unityAction = (bool value) =>
                    {
                        if (value)
                        {
                            if (propertyIsEnum)
                            {
                                propertyInfo.SetValue(bindModel, Enum.Parse(propertyInfo.PropertyType, toggle.name), null);
                            }
                            else
                            {
                                // int.Parse throws for a toggle name that is not an integer, and
                                // nothing here catches it.
                                propertyInfo.SetValue(bindModel, int.Parse(toggle.name), null);
                            }
                        }
                    };

                    toggles[i].onValueChanged.AddListener(unityAction);
                    AddUiEventBase(toggles[i].onValueChanged);
                    AddUiEventHandler(unityAction);
                }
            }
        }

        private void SetToggleGroupValue(Toggle[] toggles, PropertyInfo propertyInfo)
        {
            // Exactly the toggle whose name equals the current value is turned on and the rest
            // off; a value that matches no name turns them all off.
            bool propertyIsEnum = propertyInfo.PropertyType.IsEnum;

            for (int i = 0; i < toggles.Length; i++)
            {
                string propertyValue;
                if (propertyIsEnum)
                {
                    // For an enum, ToString gives the member name, e.g. MyEnum = enumvalue2 turns
                    // on the toggle named "enumvalue2".
                    propertyValue = GetPropertyValueAsString(propertyInfo).ToString();
                }
                else
                {
                    // For an int property of 2 the toggle named "2" is turned on.
                    propertyValue = GetPropertyValueAsInt(propertyInfo).ToString();
                }

                if (toggles[i].name == propertyValue)
                {
                    toggles[i].isOn = true;
                }
                else
                {
                    toggles[i].isOn = false;
                }
            }
        }



        /// <summary>
        /// The PropertyChangedEventHandlers and UnityActions will be removed on ClearBindings(),
        /// so they won't stack on rebind.
        /// </summary>
        private void AddPropertyChangedEventHandler(PropertyChangedEventHandler propertyChangedEventHandler)
        {
            // The delegate is kept because removing a lambda later needs the same instance.
            bindModel.PropertyChanged += propertyChangedEventHandler;
            propertyChangedEventHandlers.Add(propertyChangedEventHandler);
        }

        /// <summary>
        /// Will be used to remove references on ClearBindings.
        /// </summary>
        private void AddUiEventBase(UnityEventBase eventBase)
        {
            // Several bindings on one control share its event; storing it once keeps ClearBindings
            // from visiting it twice.
            if (!uiEventBaseList.Contains(eventBase))
            {
                uiEventBaseList.Add(eventBase);
            }
        }

        /// <summary>
        /// Event handlers as they need to be typed when removed.
        /// </summary>
        private void AddUiEventHandler<T0>(UnityAction<T0> unityAction)
        {
            // A missing key leaves foundHandlerObject null, which creates the list for that
            // argument type, e.g. on the first string listener from an InputField.
            uiEventHandlersT0.TryGetValue(typeof(T0), out object foundHandlerObject);
            if (foundHandlerObject == null)
            {
                foundHandlerObject = new List<UnityAction<T0>>();
                uiEventHandlersT0[typeof(T0)] = foundHandlerObject;
            }
            var listOfEventHandlers = (List<UnityAction<T0>>)foundHandlerObject;
            listOfEventHandlers.Add(unityAction);
        }

        private void RemoveUiEventHandlers<T0>(UnityEventBase eventBase)
        {
            // An event of another argument type fails the pattern match and is skipped; a matching
            // event is offered every stored listener of that type, not only those added to it.
            if (eventBase is UnityEvent<T0> unityEvent && uiEventHandlersT0.TryGetValue(typeof(T0), out object foundHandlerObject))
            {
                foreach (UnityAction<T0> unityAction in (List<UnityAction<T0>>)foundHandlerObject)
                {
                    unityEvent.RemoveListener(unityAction);
                }
            }
        }

        /// <summary>
        /// Detaches all model handlers and UI listeners this binder added and empties its lists, so
        /// the same binder can bind again; listeners added by other code stay on the controls.
        /// </summary>
        public void ClearBindings()
        {
            // Remove EventHandlers for PropertyChanged
            for (int i = 0; i < propertyChangedEventHandlers.Count; i++)
            {
                bindModel.PropertyChanged -= propertyChangedEventHandlers[i];
            }
            propertyChangedEventHandlers.Clear();

            // Remove the unity event handlers this binder added
            foreach (var unityEventBase in uiEventBaseList)
            {
                // string, float and bool match the InputField, Slider and Toggle listeners the
                // Bind overloads create.
                RemoveUiEventHandlers<string>(unityEventBase);
                RemoveUiEventHandlers<float>(unityEventBase);
                RemoveUiEventHandlers<bool>(unityEventBase);
            }
            uiEventBaseList.Clear();
            uiEventHandlersT0.Clear();
        }

        private string GetPropertyValueAsString(PropertyInfo propertyInfo)
        {
            // A null value, such as an unset string property, displays as an empty string.
            object propertyValue = propertyInfo.GetValue(bindModel, null);
            if (propertyValue != null)
            {
                return propertyValue.ToString();
            }
            return "";
        }

        /// <summary>
        /// For numeric properties.
        /// </summary>
        private int GetPropertyValueAsInt(PropertyInfo propertyInfo)
        {
            object propertyValue = propertyInfo.GetValue(bindModel, null);
            // Only int, float, uint and double convert; other types and null give 0.
            // Convert.ToInt32 rounds, so a float 2.7 yields 3.
            if (((propertyInfo.PropertyType == typeof(int))
                || (propertyInfo.PropertyType == typeof(float))
                || (propertyInfo.PropertyType == typeof(uint))
                || (propertyInfo.PropertyType == typeof(double))) && propertyValue != null)
            {
                return Convert.ToInt32(propertyValue);
            }
            return 0;
        }

        private float GetPropertyValueAsFloat(PropertyInfo propertyInfo)
        {
            object propertyValue = propertyInfo.GetValue(bindModel, null);
            // Uses the same type list as the int helper, so a bool or enum property shows as 0 on
            // a slider.
            if (((propertyInfo.PropertyType == typeof(float))
                || (propertyInfo.PropertyType == typeof(int))
                || (propertyInfo.PropertyType == typeof(uint))
                || (propertyInfo.PropertyType == typeof(double))) && propertyValue != null)
            {
                return Convert.ToSingle(propertyValue);
            }
            return 0f;
        }

        private bool GetPropertyValueAsBool(PropertyInfo propertyInfo)
        {
            object propertyValue = propertyInfo.GetValue(bindModel, null);
            // Numbers are true when nonzero, e.g. 0.0 gives false and 0.5 gives true; types
            // outside the list give false.
            if (((propertyInfo.PropertyType == typeof(bool))
                || (propertyInfo.PropertyType == typeof(float))
                || (propertyInfo.PropertyType == typeof(int))
                || (propertyInfo.PropertyType == typeof(uint))
                || (propertyInfo.PropertyType == typeof(double))) && propertyValue != null)
            {
                return Convert.ToBoolean(propertyValue);
            }
            return false;
        }


        private bool DirectionFromObject(FsBindDirection dir)
        {
            // TwoWay counts for both directions, so both this and DirectionFromUI accept it.
            if (dir == FsBindDirection.FromObject || dir == FsBindDirection.TwoWay)
            {
                return true;
            }
            return false;
        }

        private bool DirectionFromUI(FsBindDirection dir)
        {
            if (dir == FsBindDirection.FromUI || dir == FsBindDirection.TwoWay)
            {
                return true;
            }
            return false;
        }
    }
}
