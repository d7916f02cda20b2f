// Stand-in for the Evvinor host (Evvinor.MVVM.AttachedCommandBehavior): runs a command when an element's event fires.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Evvinor.MVVM.AttachedCommandBehavior
{
    public static class CommandBehavior
    {
        public static readonly DependencyProperty EventProperty = DependencyProperty.RegisterAttached(
            "Event", typeof(string), typeof(CommandBehavior), new PropertyMetadata(null, OnEventChanged));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached(
            "Command", typeof(ICommand), typeof(CommandBehavior));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached(
            "CommandParameter", typeof(object), typeof(CommandBehavior));

        private static readonly DependencyProperty BindingProperty = DependencyProperty.RegisterAttached(
            "Binding", typeof(BehaviorBinding), typeof(CommandBehavior));

        public static string GetEvent(DependencyObject d) { return (string)d.GetValue(EventProperty); }
        public static void SetEvent(DependencyObject d, string value) { d.SetValue(EventProperty, value); }
        public static ICommand GetCommand(DependencyObject d) { return (ICommand)d.GetValue(CommandProperty); }
        public static void SetCommand(DependencyObject d, ICommand value) { d.SetValue(CommandProperty, value); }
        public static object GetCommandParameter(DependencyObject d) { return d.GetValue(CommandParameterProperty); }
        public static void SetCommandParameter(DependencyObject d, object value) { d.SetValue(CommandParameterProperty, value); }

        private static void OnEventChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BehaviorBinding binding = (BehaviorBinding)d.GetValue(BindingProperty);
            if (binding == null)
            {
                binding = new BehaviorBinding(d);
                d.SetValue(BindingProperty, binding);
            }
            binding.Hook((string)e.NewValue);
        }
    }

    public class BehaviorBinding
    {
        private EventInfo _eventInfo;
        private Delegate _handler;

        internal BehaviorBinding(DependencyObject owner)
        {
            this.Owner = owner;
        }

        public DependencyObject Owner { get; private set; }
        public string Event { get; private set; }
        public ICommand Command => CommandBehavior.GetCommand(this.Owner);
        public object CommandParameter => CommandBehavior.GetCommandParameter(this.Owner);

        internal void Hook(string eventName)
        {
            if (this._eventInfo != null)
            {
                this._eventInfo.RemoveEventHandler(this.Owner, this._handler);
                this._eventInfo = null;
            }
            this.Event = eventName;
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            this._eventInfo = this.Owner.GetType().GetEvent(eventName);
            if (this._eventInfo == null)
            {
                throw new ArgumentException(string.Format("{0} has no event {1}", this.Owner.GetType().Name, eventName));
            }
            MethodInfo method = typeof(BehaviorBinding).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            this._handler = Delegate.CreateDelegate(this._eventInfo.EventHandlerType, this, method);
            this._eventInfo.AddEventHandler(this.Owner, this._handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            object parameter = this.CommandParameter ?? this;
            ICommand command = this.Command;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
