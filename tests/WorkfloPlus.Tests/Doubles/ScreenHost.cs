/*
 * Stands in for the screen by implementing the alert, navigation and step-warning interfaces, each
 * one appending its request to a public list in call order; nothing clears the lists, so they
 * accumulate for the host's life.
 */
using System;
using System.Collections.Generic;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>The screen a view model drives: records the navigations, alerts and step warnings it asks for.</summary>
    public class ScreenHost : IAlert, INavigator, IStepWarningAlert
    {
        public List<int> Alerts { get; } = new List<int>();
        public List<(Type Screen, object Argument)> Navigations { get; } = new List<(Type, object)>();
        public List<string> Warnings { get; } = new List<string>();

        public void ShowAlert(int id) => Alerts.Add(id);

        /// <summary>
        /// Stores the target view model's type with the argument, which is null when the caller
        /// passes none.
        /// </summary>
        public void Navigate<T>(object navigationObject = null) where T : BaseViewModel => Navigations.Add((typeof(T), navigationObject));

        public void ShowStepWarningAlert(string warningText) => Warnings.Add(warningText);
    }
}
