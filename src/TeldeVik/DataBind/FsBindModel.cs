using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TeldeVik.DataBind
{
	public enum FsBindDirection
	{
		FromObject,
		FromUI,
		TwoWay
	}

	/// <summary>
	/// Base for bindable models: a property set through SetProperty raises PropertyChanged with its
	/// name when the value changes.
	/// </summary>
	public class FsBindModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
