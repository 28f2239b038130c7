/*
 * A StackLayout that owns one TapGestureRecognizer that can be attached and detached repeatedly,
 * with its Tapped handler fixed by the first non-null handler supplied.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PritaRo
{
    public class LayoutGestureRecognizer : StackLayout
    {
        private TapGestureRecognizer tapGestureRecognizer;
        private EventHandler gestureFunction = null;

        public LayoutGestureRecognizer()
        {
            tapGestureRecognizer = new TapGestureRecognizer();
        }

        public void RemoveGestureRecognizer()
        {
            GestureRecognizers.Remove(tapGestureRecognizer);
        }

        /// <summary>
        /// Adds gesture recognizer (tap), with an optional gesture function
        /// </summary>
        /// <param name="gestureFunction"></param>
        public void AddGestureRecognizer(EventHandler gestureFunction=null)
        {
            // Later handlers are ignored once one is set, and the recognizer is added on each
            // call, so Add and Remove calls should be paired.
            if(this.gestureFunction==null && gestureFunction!=null)
            {
                this.gestureFunction = gestureFunction;
                tapGestureRecognizer.Tapped += gestureFunction;
            }
            GestureRecognizers.Add(tapGestureRecognizer);
        }

    }
}
