// Stands in for the unity-webview plug-in's WebViewObject. No native view exists: the pages it is
// asked to load are kept in WebViewObject.Pages and reported, Visible says whether a view shows, and
// Destroy() closes the view and destroys its object.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public static List<string> Pages = new List<string>();
    public static bool Visible;

    public void SetMargins(int left, int top, int right, int bottom)
    {
        // no screen area to place a view in
    }

    public void SetVisibility(bool v)
    {
        Visible = v;
    }

    public void LoadURL(string url)
    {
        Pages.Add(url);
        Engine.Report("Web view shows " + url);
    }

    public void Destroy()
    {
        Visible = false;
        Engine.Report("Web view closed");
        Destroy(gameObject);
    }
}
