using System;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;

namespace DoubleClickBehavior.Behavior
{
    /// <summary>
    /// Action to Invoke Method invoked -> else MouseEventHandler not possible or Void no Boolean or Something else
    /// </summary>
    public class InvokeMethodAction : TargetedTriggerAction<UIElement>
    {

        public event Handler MethodToInvoke;

        public delegate void Handler(object sender, RoutedEventArgs e);


        protected override void Invoke(object parameter)
        {
            if (MethodToInvoke != null)
            {
                // Handlers always receive null event arguments.
                MethodToInvoke(Target, null);
            }
        }
        
    }
}
