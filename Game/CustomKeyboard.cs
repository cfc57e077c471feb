/*
 * Holds the state and callbacks of an on-screen keyboard behind static members. Callers assign the
 * static delegate fields, and the instance methods OnTextChanged through OnKeyboardWillHide
 * forward to them only when a delegate is set. OnKeyboardDidShow also fills dimentions from a
 * comma-separated string. ShowKeyboard, SetText and HideOnTap have empty bodies, so HideKeyboard,
 * which hides Android navigation and zeroes dimentions, is the only outgoing action. Reset, called
 * by ApplicationPauseHandler before a restart, drops every handler and marks the keyboard hidden.
 */
using System;
using UnityEngine;

public class CustomKeyboard : MonoBehaviour
{
    public delegate void TextChanged(string text);
    public delegate void ReturnKeyPressed();
    public delegate void KeyboardDidShow();
    public delegate void KeyboardDidHide();
    public delegate void KeyboardWillShow();
    public delegate void KeyboardWillHide();

    public static TextChanged TextChangedHandler;
    public static ReturnKeyPressed ReturnKeyPressedHandler;
    public static KeyboardDidShow KeyboardDidShowHandler;
    public static KeyboardDidHide KeyboardDidHideHandler;
    public static KeyboardWillShow KeyboardWillShowHandler;
    public static KeyboardWillHide KeyboardWillHideHandler;
	
		
	public enum ReturnKeyType
	{
		Default = 0,
		Send = 1,
		Done = 2,
		Search = 3
	}

	/// <summary>
	/// Keyboard rectangle taken from the string given to OnKeyboardDidShow; it is all zeros until
	/// the first show and after every hide.
	/// </summary>
	public static Rect dimentions = new Rect();

	private static GameObject parent = null;
	
	private static bool isOnScreen = false;
	public static bool IsOnScreen
	{
		get { return isOnScreen; }
	}

    public static void Reset()
    {
        isOnScreen = false;
        TextChangedHandler = null;
        ReturnKeyPressedHandler = null;
        KeyboardDidHideHandler = null;
        KeyboardDidShowHandler = null;
        KeyboardWillHideHandler = null;
        KeyboardWillShowHandler = null;
        HideKeyboard ();
    }

	public static void ShowKeyboard(ReturnKeyType returnKeyType, string text)
	{
	}

	public static void HideKeyboard()
	{
		AndroidNativeNotivication.HideAndroidNavigations();
		dimentions.Set( 0, 0, 0, 0 );
	}

	public static void SetText( string text )
	{
	}

    public static void HideOnTap( bool hide )
    {
    }

    void OnTextChanged(string text)
    {
        if(TextChangedHandler != null)
        {
            TextChangedHandler(text);
        }
    }

    void OnReturnKeyPressed()
    {
        if(ReturnKeyPressedHandler != null)
        {
            ReturnKeyPressedHandler();
        }
    }

    /// <summary>
    /// Expects exactly four parts: for example, "0,600,1080,720" gives x 0, y 600, width 1080,
    /// height 720, and any other count keeps the old rectangle. float.Parse uses the current
    /// culture and throws on a part that is not a number, before the handler runs.
    /// </summary>
    void OnKeyboardDidShow(string dimentionString)
    {
        isOnScreen = true;
        if( dimentionString != null )
        {
            string[] values = dimentionString.Split( new Char[]{','} );
            if( values.Length == 4 )
            {
                dimentions.x = float.Parse( values[0] );
                dimentions.y = float.Parse( values[1] );
                dimentions.width = float.Parse( values[2] );
                dimentions.height = float.Parse( values[3] );
            }
        }
        
        if(KeyboardDidShowHandler != null)
        {
            KeyboardDidShowHandler();
        }
    }

    void OnKeyboardDidHide()
    {
        dimentions.Set( 0, 0, 0, 0 );
        if(KeyboardDidHideHandler != null)
        {
            KeyboardDidHideHandler();
        }
    }

    void OnKeyboardWillShow()
    {
        if(KeyboardWillShowHandler != null)
        {
            KeyboardWillShowHandler();
        }
    }

    /// <summary>
    /// isOnScreen becomes false here at will-hide but becomes true only at did-show, so it reads
    /// false during both transitions.
    /// </summary>
    void OnKeyboardWillHide()
    {
        isOnScreen = false;
        if(KeyboardWillHideHandler != null)
        {
            KeyboardWillHideHandler();
        }
    }
}
