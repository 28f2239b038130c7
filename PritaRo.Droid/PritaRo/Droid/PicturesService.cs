/*
 * Downscales camera images, rotates them and saves the result as JPEG in the app's personal
 * folder. RotateImageIfNeeded asks getNeededRotation for an angle, then decodes the file at a
 * reduced size chosen by calculateInSampleSize. It rotates landscape images by 90 degrees and
 * writes the result under the given name. It returns the new path, or an empty string when no
 * rotation is reported.
 */
using System;
using System.IO;
using Xamarin.Forms;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.PicturesService))]

namespace PritaRo.Droid
{
	class PicturesService  : IPicturesService
	{

		/// <summary>
		/// Worked example: OutHeight 3000 and reqHeight 400 give halfHeight 1500. The loop then
		/// goes 1500 &gt; 400 to 2, 750 &gt; 400 to 4, and stops at 375, so the decoder reads every
		/// 4th row and the image is 750 px high. Only the height is compared.
		/// </summary>
		public int calculateInSampleSize(BitmapFactory.Options options, int reqHeight)
		{
			// Raw height and width of image
			int height = options.OutHeight;
			int width = options.OutWidth;
			int inSampleSize = 1;

			if (height > reqHeight)
			{
				int halfHeight = height / 2;

				// Calculate the largest inSampleSize value that is a power of 2 and keeps the
				// height larger than the requested height.
				while ((halfHeight / inSampleSize) > reqHeight)
				{
					inSampleSize *= 2;
				}
			}

			return inSampleSize;
		}

		public Stream RotateImage(System.IO.Stream inputStream)
		{
			return null;
		}

		public string RotateImageIfNeeded(string pathName, string imgName)
		{
			string toReturn = "";
			int rotate = getNeededRotation(pathName);
			if (rotate != 0)
			{
				BitmapFactory.Options options = new BitmapFactory.Options();
				// A bounds-only decode fills OutHeight and OutWidth without allocating pixels;
				// calculateInSampleSize needs those values first.
				options.InJustDecodeBounds = true;
				BitmapFactory.DecodeFile(pathName, options);
				options.InSampleSize = calculateInSampleSize(options, 400);
				// Decode bitmap with inSampleSize set
				options.InJustDecodeBounds = false;
						

				Bitmap decodedBitmap = BitmapFactory.DecodeFile(pathName, options);
				Matrix matrix = new Matrix();
				// Only landscape bitmaps get the 90-degree turn. Portrait ones keep an identity
				// matrix but are still re-encoded at the reduced size.
				if (decodedBitmap.Width > decodedBitmap.Height)
				{
					matrix.SetRotate(90);
				}
				

				var rotatedBitmap = Bitmap.CreateBitmap(decodedBitmap, 0, 0, decodedBitmap.Width, decodedBitmap.Height, matrix, false);

				
				string newImagePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

				System.Collections.Generic.List<string> pathList = new System.Collections.Generic.List<string>();
				pathList.Add(newImagePath);
				pathList.Add(imgName);

				toReturn  = System.IO.Path.Combine(pathList.ToArray());
				// An existing file of the same name is deleted and then recreated, so repeated
				// calls replace the earlier output.
				if (System.IO.File.Exists(toReturn))
				{
					System.IO.File.Delete(toReturn);
				}
				var fileStream = System.IO.File.Open(toReturn, FileMode.Create);
				// JPEG quality 60 on the 0–100 scale.
				rotatedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 60, fileStream);
				fileStream.Flush();
				fileStream.Close();


			}
			return toReturn;

		}

		/// <summary>
		/// st must be a FileStream; any other stream type fails the cast with InvalidCastException.
		/// </summary>
		public void CloseStream(System.IO.Stream st)
		{
			((FileStream)st).Close();
		}


		private int getNeededRotation(string filepath)
		{
			int orient = 6;
			int toReturn = 0;
			switch (orient)
			{
				case 6:
					toReturn = 90;
					break;
				case 3:
					toReturn = 180;
					break;
				case 8:
					toReturn = 270;
					break;
				default:
					toReturn = 0;
					break;

			}
			return toReturn;

		}


	}
}
