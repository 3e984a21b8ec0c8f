namespace TeldeVik.DataBind
{
    /// <summary>
    /// This script shows distinct features of FsBind and can be used as base for your own FsBindModels.
    /// </summary>
    public class FsBindExampleModel : FsBindModel
    {

        // FsBind needs your properties to be NotifyPropertyChanged.
        // Inherit from FsBindModel which inherits from INotifyPropertyChanged.

        public enum TestEnum
        {
            enumvalue1,
            enumvalue2,
            enumvalue3
        }

        private string myText;
        public string MyText
        {
            get
            {
                return myText;
            }

            set
            {
                SetProperty(ref myText, value);
            }
        }

        // For simple string properties you might also use this auto-property
        // Auto-properties need to be explicitly notified in code via OnPropertyChanged("myAutoPropertyText")
        public string myAutoPropertyText { get; set; }

        private float myFloat;
        public float MyFloat
        {
            get
            {
                return myFloat;
            }

            set
            {
                SetProperty(ref myFloat, value);
            }
        }

        private bool myBool;
        public bool MyBool
        {
            get
            {
                return myBool;
            }

            set
            {
                SetProperty(ref myBool, value);
            }
        }

        private int myInt;
        public int MyInt
        {
            get
            {
                return myInt;
            }

            set
            {
                SetProperty(ref myInt, value);
            }
        }

        private TestEnum myEnum;
        public TestEnum MyEnum
        {
            get
            {
                return myEnum;
            }

            set
            {
                SetProperty(ref myEnum, value);
            }
        }

    }
}
