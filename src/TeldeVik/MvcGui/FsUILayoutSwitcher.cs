/*
 * Switches a UI between saved layouts according to screen size. Each FsUILayoutVersion stores
 * snapshots of RectTransforms and puts them back when it is activated. FsUILayoutSwitcher
 * considers only the versions whose platform matches case-insensitively and picks the one with the
 * largest minScreenSize that is not above the screen diagonal in inches. It can optionally check
 * again each frame when the size changes. Snapshots are taken from monitoredElements, and elements
 * that hold a CanvasScaler go into a separate list that also restores scaleFactor and
 * referencePixelsPerUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
    public class FsUILayoutSwitcher : MonoBehaviour
    {
        public bool autoInitialize = false;
        public bool monitorWindowSize = false;
        public string platform = "Desktop";
        /// <summary>
        /// Screen diagonal in inches at the last activation. Update compares the current size
        /// against it to detect a resize.
        /// </summary>
        private float currentWindowSize = 0;
        public RectTransform[] monitoredElements;

        /// <summary>
        /// Set only by SelectLayout. ActivateLayout chooses by size and does not update this field.
        /// </summary>
        public int currentSelectedLayout;
        public FsUILayoutVersion[] layouts;


        private void Start()
        {
            if (autoInitialize)
            {
                ActivateLayout(platform);
            }
        }
        private void Update()
        {
            // Approximately ignores tiny float differences. A real size change reselects a layout
            // for the platform used last.
            if (monitorWindowSize && !Mathf.Approximately(GetScreenSize(), currentWindowSize))
            {
                ActivateLayout(platform);
            }
        }

        /// <summary>
        /// Applies a layout by array index without checking platform or size. An index outside the
        /// array throws.
        /// </summary>
        public void SelectLayout(int index)
        {
            currentSelectedLayout = index;
            layouts[currentSelectedLayout].ActivateLayout();
        }

        public void ActivateLayout(string platform)
        {
            this.platform = platform;
            var windowSize = GetScreenSize();
            // The size is stored before the search, so Update does not retry every frame when no
            // version matches. It retries only after the size changes again.
            currentWindowSize = windowSize;
            Debug.Log(string.Format("FsUILayoutSwitcher ActivateLayout for platform '{0}' , screensize '{1}', orientation '{2}'", platform, windowSize.ToString(), Screen.orientation.ToString()));

            // Sorted from largest to smallest minScreenSize, so the first version the screen
            // reaches is the largest threshold that fits. Example: with thresholds 10, 7 and 0 and
            // a 9-inch screen, 10 fails and 7 is applied.
            var versions = layouts.Where(arg => String.Equals(arg.platform, platform, StringComparison.OrdinalIgnoreCase)).OrderByDescending(arg => arg.minScreenSize).ToList();
            if (versions.Count < 1)
            {
                Debug.Log("FsUILayoutSwitcher found no layout version for platform: " + platform);
                return;
            }
            foreach (FsUILayoutVersion item in versions)
            {
                // If the screen is smaller than every threshold, nothing is applied and the
                // current layout stays as it is.
                if (currentWindowSize >= item.minScreenSize)
                {
                    item.ActivateLayout();
                    return;
                }
            }
        }

        /// <summary>
        /// Diagonal in inches from the pixel size and DPI. Example: 1920x1080 at the 96 fallback is
        /// 20 by 11.25 inches, and sqrt(400 + 126.5625) is about 22.9.
        /// </summary>
        public static float GetScreenSize()
        {
            float diagonalDpi = Screen.dpi;
            // If Screen.dpi returns zero, use an equivalent of SystemInfo.dpi.
            if (diagonalDpi <= 0)
            {
                diagonalDpi = 96f;
            }

            float horizontalInches = Screen.width / diagonalDpi;
            float verticalInches = Screen.height / diagonalDpi;
            return Mathf.Sqrt(
                  Mathf.Pow(horizontalInches, 2) +
                  Mathf.Pow(verticalInches, 2));
        }
    }




    [System.Serializable]
    public class FsUILayoutVersion
    {
        public string Name = "new layout";
        public string platform;
        public float minScreenSize;
        public bool landscape = true;
        public bool portrait = true;

        [EnumFlag]
        public AspectRatio aspectRatio;
        /// <summary>
        /// Bit flags, so several ratios can be combined; None is zero and each ratio has its own
        /// bit.
        /// </summary>
        [Flags]
        public enum AspectRatio
        {
            None = 0,
            _4_3 = 1 << 0,
            _16_9 = 1 << 1,
            _21_9 = 1 << 2,
            _2_1 = 1 << 3,
            Other = 1 << 4

        }

        /// <summary>
        /// Serialized so that saved snapshots persist with the object that holds the switcher.
        /// </summary>
        [SerializeField]
        List<FsUILayoutSwitchElement> layoutElements = new List<FsUILayoutSwitchElement>();

        [SerializeField]
        List<FsUILayoutSwitchCanvasScaler> canvasScalerElements = new List<FsUILayoutSwitchCanvasScaler>();

        public int ElementCount { get { return layoutElements.Count; } }

        public int CanvasScalerElementCount { get { return canvasScalerElements.Count; } }



        /// <summary>
        /// Applies the plain elements first and then the canvas scalers. Each one restores its
        /// stored values onto its RectTransform.
        /// </summary>
        public void ActivateLayout()
        {
            foreach (var item in layoutElements)
            {
                item.ApplyProperties();
            }
            foreach (var item in canvasScalerElements)
            {
                item.ApplyProperties();
            }
        }


        /// <summary>
        /// Replaces the whole snapshot with the current state of the given elements.
        /// </summary>
        public void SaveLayout(RectTransform[] monitoredElements)
        {
            Clear();
            foreach (RectTransform item in monitoredElements)
            {
                AddLayoutElement(item);
            }
        }


        public void Clear()
        {
            layoutElements.Clear();
            canvasScalerElements.Clear();
        }
        /// <summary>
        /// Adds snapshots only for elements not yet in either list and leaves the stored values of
        /// existing ones untouched. The lists grow during the loop, so a RectTransform that appears
        /// twice in the array is added once.
        /// </summary>
        public void AddMissingElements(RectTransform[] monitoredElements)
        {
            foreach (RectTransform item in monitoredElements)
            {
                bool add = true;
                if (layoutElements.Where(arg => arg.rectTransform == item).Count() > 0)
                {
                    add = false;
                }
                if (canvasScalerElements.Where(arg => arg.rectTransform == item).Count() > 0)
                {
                    add = false;
                }
                if (add)
                {
                    AddLayoutElement(item);
                }
            }
        }



        /// <summary>
        /// A RectTransform whose GameObject has a CanvasScaler goes only into the scaler list.
        /// Every other RectTransform goes into the plain list.
        /// </summary>
        public void AddLayoutElement(RectTransform rectTransform)
        {
            if (rectTransform.GetComponent<CanvasScaler>())
            {
                var element = new FsUILayoutSwitchCanvasScaler(rectTransform);
                canvasScalerElements.Add(element);
            }
            else
            {
                FsUILayoutSwitchElement element = new FsUILayoutSwitchElement(rectTransform);
                layoutElements.Add(element);
            }
        }


        private void DebugPrintElements()
        {
            foreach (var item in layoutElements)
            {
                Debug.Log("element = " + item.rectTransform.name);
            }
        }
    }




    [System.Serializable]
    public class FsUILayoutSwitchCanvasScaler : FsUILayoutSwitchElement
    {
        public float scaleFactor;
        public float referencePixelsPerUnit;

        /// <summary>
        /// The base constructor calls UpdateProperties, and the call dispatches to the override
        /// below, so the scaler values are captured at construction as well.
        /// </summary>
        public FsUILayoutSwitchCanvasScaler(RectTransform rectTransform) : base(rectTransform)
        {
        }

        public override void UpdateProperties()
        {
            base.UpdateProperties();
            var scaler = rectTransform.GetComponent<CanvasScaler>();
            scaleFactor = scaler.scaleFactor;
            referencePixelsPerUnit = scaler.referencePixelsPerUnit;
        }

        public override void ApplyProperties()
        {
            base.ApplyProperties();
            var scaler = rectTransform.GetComponent<CanvasScaler>();
            scaler.scaleFactor = scaleFactor;
            scaler.referencePixelsPerUnit = referencePixelsPerUnit;
        }
    }

    [System.Serializable]
    public class FsUILayoutSwitchElement
    {

        public RectTransform rectTransform;
        public bool active;

        public Vector3 anchoredPosition3D;
        public Vector2 pivot;
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 offsetMin;
        public Vector2 offsetMax;
        public Vector2 sizeDelta;
        public Vector3 localScale;
        public Quaternion localRotation;


        /// <summary>
        /// The state is captured at once, so a new element is a snapshot of the moment it was
        /// added.
        /// </summary>
        public FsUILayoutSwitchElement(RectTransform rectTransform)
        {
            this.rectTransform = rectTransform;
            UpdateProperties();
        }

        public virtual void UpdateProperties()
        {
            active = rectTransform.gameObject.activeSelf;
            anchoredPosition3D = rectTransform.anchoredPosition3D;
            pivot = rectTransform.pivot;
            anchorMin = rectTransform.anchorMin;
            anchorMax = rectTransform.anchorMax;
            offsetMin = rectTransform.offsetMin;
            offsetMax = rectTransform.offsetMax;
            sizeDelta = rectTransform.sizeDelta;
            localScale = rectTransform.localScale;
            localRotation = rectTransform.localRotation;
        }

        public virtual void ApplyProperties()
        {
            // The active state is restored too, so a layout can hide or reveal elements.
            rectTransform.gameObject.SetActive(active);
            rectTransform.anchoredPosition3D = anchoredPosition3D;
            rectTransform.pivot = pivot;
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
            // The offsets and sizeDelta are set after the anchors and pivot they are measured
            // against.
            rectTransform.offsetMin = offsetMin;
            rectTransform.offsetMax = offsetMax;
            rectTransform.sizeDelta = sizeDelta;
            rectTransform.localScale = localScale;
            rectTransform.localRotation = localRotation;
        }
    }
}
