/*
 * These are two Java-side listeners for the sign-in screen. One passes a Google sign-in result on
 * to LoginActivity. The other disables a button while an animation plays; when the animation ends,
 * it focuses a text field, opens the soft keyboard and re-enables the button.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Autofac;
using Cyriro.Mobile.Application.Support.Extensions.Droid;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings;
using WorkfloPlus.Core.LocalizationStrings.Generic;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Droid.Activities
{
    class SignInResultCallback : Java.Lang.Object, IResultCallback
    {
        /// <summary>
        /// Must be set before OnResult runs. The result is cast with as, so anything other than a
        /// GoogleSignInResult is passed on as null.
        /// </summary>
        public LoginActivity LoginActivity { get; set; }
        public async void OnResult(Java.Lang.Object result)
        {
            await LoginActivity.HandleGoogleSignInResult(result as GoogleSignInResult);
        }
    }

    class SignInAnimationListener : Java.Lang.Object, Animation.IAnimationListener
    {
        private readonly EditText _editTextToFocus;
        private readonly ContextWrapper _contextWrapper;
        private readonly Button _buttonToDisable;

        public SignInAnimationListener(ContextWrapper contextWrapper, EditText editTextToFocus, Button buttonToDisable)
        {
            _editTextToFocus = editTextToFocus;
            _contextWrapper = contextWrapper;
            _buttonToDisable = buttonToDisable;
        }

        public void OnAnimationStart(Animation animation)
        {
            _buttonToDisable.Enabled = false;
        }

        public void OnAnimationEnd(Animation animation)
        {
            _editTextToFocus.RequestFocus();
            // Posting defers the keyboard request until the view has processed the focus change.
            // Forced opens the keyboard even though the user did not tap the field.
            _editTextToFocus.Post(() =>
            {
                if (_contextWrapper.GetSystemService(Context.InputMethodService) is InputMethodManager manager)
                {
                    manager.ShowSoftInput(_editTextToFocus, ShowFlags.Forced);
                }
            });
            _buttonToDisable.Enabled = true;
        }

        public void OnAnimationRepeat(Animation animation)
        {

        }
    }
}
