/*
 * Demonstrates data binding by building a sample model each time the view appears and binding its
 * properties to input controls and echo labels. Each property gets a two-way binding to an
 * editable control and a model-to-view binding to a label, so edits show up in the label. A button
 * clears every binding held by the binder.
 */
using TeldeVik.DataBind;
using UnityEngine;
using UnityEngine.UI;

namespace TeldeVik.MvcGui.Demo 
{
	public class DemoDataBindingViewController : FsUIViewController 
	{
		public Button btnRemoveBinding;

		public InputField txtInput;
		public Text lblTextEcho;

		public Slider slider;
		public Text lblSliderEcho;

		public Toggle toggle;
		public Text lblToggleEcho;

		public ToggleGroup toggleGroup;
		public Text lblToggleGroupEcho;

		public ToggleGroup toggleGroupEnum;
		public Text lblToggleGroupEnumEcho;


		private FsBindExampleModel model;
		private FsDataBinder<FsBindExampleModel> fsDataBinder;


		protected override void ViewDidAppear ()
		{
			base.ViewDidAppear ();
			// Listeners go on before the model exists, so the button is wired even if binding
			// later fails.
			AddEventListeners ();

			model = new FsBindExampleModel ();
			model.MyText = "mijn tekst";
			model.MyFloat = 75;
			model.MyInt = 1;
			model.MyEnum = FsBindExampleModel.TestEnum.enumvalue2;

			BindData ();
		}

		private void AddEventListeners(){
			// Removing first keeps repeated appearances from stacking duplicate click handlers on
			// the button.
			btnRemoveBinding.onClick.RemoveListener(RemoveDataBinding);
			btnRemoveBinding.onClick.AddListener(RemoveDataBinding);
		}

		private void BindData()
		{
			// A new binder is made on every appearance, bound to the freshly built model.
			fsDataBinder = new FsDataBinder<FsBindExampleModel>(model);
			fsDataBinder.Bind("MyText", txtInput, FsBindDirection.TwoWay);
			// Pairs like this one share a property name, so a change made through the input field
			// reaches the echo label via the model.
			fsDataBinder.Bind("MyText", lblTextEcho, FsBindDirection.FromObject);

			fsDataBinder.Bind("MyFloat", slider, FsBindDirection.TwoWay);
			fsDataBinder.Bind("MyFloat", lblSliderEcho, FsBindDirection.FromObject);

			// MyBool is not set above, so the toggle starts from the model's own initial value.
			fsDataBinder.Bind("MyBool", toggle, FsBindDirection.TwoWay);
			fsDataBinder.Bind("MyBool", lblToggleEcho, FsBindDirection.FromObject);

			fsDataBinder.Bind("MyInt", toggleGroup, FsBindDirection.TwoWay);
			fsDataBinder.Bind("MyInt", lblToggleGroupEcho, FsBindDirection.FromObject);

			fsDataBinder.Bind("MyEnum", toggleGroupEnum, FsBindDirection.TwoWay);
			fsDataBinder.Bind("MyEnum", lblToggleGroupEnumEcho, FsBindDirection.FromObject);
		}

		private void RemoveDataBinding()
		{
			Debug.Log ("RemoveDataBinding");
			// Clears every binding on the current binder; the controls stay on screen but stop
			// syncing with the model.
			fsDataBinder.ClearBindings ();
		}

		public void HandleBtnClose()
		{
			Debug.Log ("HandleBtnClose");
			mainPanel.Hide ();
		}
	}
}
