// Starts MainActivity on the stand-in host (create, then resume) and prints what its screen then shows.
using System;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MobileUI.Droid;
using StandIn;

var activity = Host.Start<MainActivity>();
var webView = activity.FindViewById<WebView>(Resource.Id.webView);
Console.WriteLine("URL: " + webView.Url);
Console.WriteLine("Splash visible: " + (activity.FindViewById<View>(Resource.Id.splash).Visibility == ViewStates.Visible));
Console.WriteLine("Status: " + activity.FindViewById<TextView>(Resource.Id.text).Text);
Console.WriteLine("JavaScript interfaces: " + string.Join(", ", webView.JavascriptInterfaces.Keys));
