/*
 * Shows one procedure step as an order number, title, description and optional image, sizing the
 * image through its LayoutElement from the sprite's aspect ratio. The fullscreen button only
 * raises OnFullscreenClicked. SetFullscreen, called from outside with the parent width, switches
 * the layout and lets a click on the image toggle zoom. Zoom moves between the image's default
 * width and the smaller of the parent width and the texture width. The displayed sprite and its
 * texture are destroyed when the step changes or the view disappears.
 */
using JalviZa;
using JaltaTra.BusinessLayer.Models;
using TeldeVik.Helpers;
using TeldeVik.MvcGui;
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace JalviZa.ViewControllers
{
    public class ProcedureCaseInformationViewController : FsUIViewController
    {
        public ScrollRect scrollRect;
        public Button btnFullscreen;
        public TextMeshProUGUI lblOrderNr;
        public TextMeshProUGUI lblTitle;
        public TextMeshProUGUI lblDescription;
        public Image imgStep;
        /// <summary>
        /// Rect width of the image, captured when the step's sprite is assigned; unzoomed and
        /// non-fullscreen sizes return to it.
        /// </summary>
        float imgStepDefaultWidth;
        public Sprite maximizeSprite;
        public Sprite minimizeSprite;

        public event EventHandler OnFullscreenClicked;
        private float parentContainerFullscreenWidth;
        /// <summary>
        /// True while the fullscreen image is enlarged; reset to false when fullscreen ends.
        /// </summary>
        private bool imgStepZoomed = false;

        protected override void ViewDidAppear()
        {
            base.ViewDidAppear();
            AddEventHandlers();
        }

        protected override void ViewWillDisappear()
        {
            RemoveEventHandlers();
            base.ViewWillDisappear();
        }

        protected override void ViewDidDisappear()
        {
            CleanSprite();
            base.ViewDidDisappear();
        }

        private void AddEventHandlers()
        {
            btnFullscreen.onClick.AddListener(HandleBtnFullscreenClicked);
        }

        private void RemoveEventHandlers()
        {
            btnFullscreen.onClick.RemoveAllListeners();

            // Also clears the image's click listener, which SetFullscreen(true) adds.
            Button imgStepButton = imgStep.GetComponent<Button>();
            imgStepButton.onClick.RemoveAllListeners();
        }

        private void CleanSprite()
        {
            if (imgStep.sprite == null)
                return;

            // The view treats the current sprite and its texture as its own and destroys both,
            // before a new step is shown and after the view disappears.
            Destroy(imgStep.sprite.texture);
            Destroy(imgStep.sprite);
        }

        public void SetProcedureStep(ProcedureStep step)
        {
            CleanSprite();
            scrollRect.verticalNormalizedPosition = 1;

            // OrderNr is shown one-based: OrderNr 0 displays "1".
            lblOrderNr.text = (step.OrderNr + 1).ToString();
            lblTitle.text = step.Name;
            lblDescription.text = step.Description;

            imgStep.gameObject.SetActive(step.HasImage());
            if (step.HasImage())
            {                
                Sprite sprite = step.Image.GetSprite();
                if (sprite != null)
                {
                    imgStep.sprite = sprite;
                    // The width is read right after the sprite is set, before any preferred size
                    // is applied here.
                    imgStepDefaultWidth = imgStep.rectTransform.rect.width;
                    UpdateImageSize(imgStep.rectTransform.rect.width);
                }
            }
        }

        private async Task UpdateImageSize(float width)
        {
            LayoutElement layout = imgStep.GetComponent<LayoutElement>();
            // Height follows the sprite's bounds ratio: bounds of 800 by 400 give 2.0, so a width
            // of 600 gets a preferred height of 300.
            float aspectRatio = imgStep.sprite.bounds.size.x / imgStep.sprite.bounds.size.y;

            layout.preferredWidth = width;            
            layout.preferredHeight = width / aspectRatio;
        }

        private void HandleBtnFullscreenClicked()
        {
            OnFullscreenClicked?.Invoke(this, EventArgs.Empty);
        }

        public void SetFullscreen(bool fullscreen, float parentWidth)
        {
            LayoutElement layout = imgStep.GetComponent<LayoutElement>();
            if (fullscreen)
            {
                parentContainerFullscreenWidth = parentWidth;
                // A flexibleWidth of 0 stops the image stretching, so preferredWidth decides its
                // size. The other branch restores flexibleWidth 1 and the default width.
                layout.flexibleWidth = 0;
                imgStep.GetComponent<Button>().onClick.AddListener(HandleImgStepClicked);
                btnFullscreen.image.sprite = minimizeSprite;
            }
            else
            {
                layout.flexibleWidth = 1;
                UpdateImageSize(imgStepDefaultWidth);
                imgStepZoomed = false;

                imgStep.GetComponent<Button>().onClick.RemoveAllListeners();
                btnFullscreen.image.sprite = maximizeSprite;
            }
        }

        private void HandleImgStepClicked()
        {
            imgStepZoomed = !imgStepZoomed;

            if(imgStepZoomed)
            {
                // Zoom never exceeds the texture's pixel width: a parent width of 1200 with a
                // texture 800 wide gives 800.
                var newWidth = Mathf.Min(parentContainerFullscreenWidth, imgStep.sprite.texture.width);                
                UpdateImageSize(newWidth);
            }
            else
            {
                UpdateImageSize(imgStepDefaultWidth);
            }            
        }
    }
}
