/*
 * A Button subclass that carries an extra, settable FunctionName string.
 */
using System;
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomButton : Button
    {
        public String FunctionName { get; set; }
        
        public CustomButton()
        {
        }
    }
}
