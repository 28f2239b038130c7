/*
 * Image with an on/off state shown by opacity: the first write to StatusOn loads the "on" picture,
 * then on gives full opacity and off gives half.
 */
using Xamarin.Forms;

namespace PritaRo
{
	public class DotImage : Image
	{
		ImageSource imageSourceOn;
		public int id;
		ImageSource imageSourceOff;
		Status statusOn = Status.NotInitialized;

		public DotImage(string imageOnPath, string imageOffPath)
		{
			imageSourceOn = ImageSource.FromFile(imageOnPath);
			imageSourceOff = ImageSource.FromFile(imageOffPath);
			id = 0;
		}

		public bool StatusOn
		{
			get
			{
				if (statusOn == Status.On)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (statusOn == Status.NotInitialized)
				{
					Source = imageSourceOn;
				}
				// Writing the current state returns early; NotInitialized matches neither case, so
				// a first write of false still sets Off and opacity 0.5.
				if ((value && statusOn == Status.On) || (!value && statusOn == Status.Off))
				{
					return;
				}

				if (value)
				{
					statusOn = Status.On;
				}
				else
				{
					statusOn = Status.Off;
				}
				if (statusOn == Status.On)
				{
					this.Opacity = 1.0;
				}
				else
				{
					this.Opacity = .5;
				}
			}
		}
		private enum Status
		{
			NotInitialized,
			On,
			Off
		}
	}
}
