/*
 * Makes sure a UI GameObject carries the layout component it needs. The component is added only
 * when missing, and the component is returned either way. Vertical and horizontal layout groups
 * are kept apart: asking for one removes the other first, so the two never sit on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui
{
    public static class FsUIHelper
    {
        public static ContentSizeFitter CheckContentSizeFitter(GameObject container)
        {
            var csf = container.AddComponentIfMissing<ContentSizeFitter>();

            return csf;
        }

        public static VerticalLayoutGroup CheckVerticalLayoutGroup(GameObject container)
        {
            // The horizontal group is removed before the vertical one is added, so a container can
            // switch orientation by calling the other method.
            container.RemoveComponent<HorizontalLayoutGroup>();
            var vlg = container.AddComponentIfMissing<VerticalLayoutGroup>();
            return vlg;
        }


        public static HorizontalLayoutGroup CheckHorizontalLayoutGroup(GameObject container)
        {
            container.RemoveComponent<VerticalLayoutGroup>();
            var hlg = container.AddComponentIfMissing<HorizontalLayoutGroup>();
            return hlg;
        }

        public static LayoutElement CheckLayoutElement(GameObject container)
        {
            var le = container.AddComponentIfMissing<LayoutElement>();
            return le;
        }
    }
}
