/*
 * Bridges to the hosting web page: callFromUnity clears the previous result and invokes a named
 * page function, and isDone stays false until callbackEvent delivers the returned string.
 */
using System;
using UnityEngine;

[NotConverted, NotRenamed]
public class BrowserCommunicator
{
    [NotRenamed]
    public bool isDone = false;
    [NotRenamed]
    public String returnedData = null;
    [NotRenamed]
    public String currentError = null;

    [NotRenamed]
    public void callFromUnity(String methodName, String arg, int arg2)
    {
        isDone = false;
        returnedData = null;
        Application.ExternalCall(methodName, arg, arg2);
    }

    [NotRenamed]
    public void callbackEvent(String returnedData)
    {
        this.isDone = true;
        this.returnedData = returnedData;
    }
    
    [NotRenamed]
    public void setupBlurAndQuitCallback()
    {
    }

    [NotRenamed]
    public void raiseBlurAndQuitEvent()
    {
        // Saves player data through GameManager when the page reports a blur or quit.
        GameManager.SavePlayerDataFromWeb();
    }
}
