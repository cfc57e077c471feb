/*
 * Marks a game object as eligible for pooling with a single flag that other code reads or sets
 * through two accessors; it holds no other state and does nothing per frame.
 */
using UnityEngine;

/// <summary>
/// An independant component that allow an object to be put in a pool using the ReourceManager
/// Very useful for dynamically generated objects such as particles or big clouds.
/// Can also be used as a standalone component to give information
/// USAGE : Put as a component of an particle prefab.
/// Call ResourceManager.getObjectFromPool() to ask for an object with the needed width and height
/// Call ResourceManager.returnObjectToPool(<gameObject>) when you don't need the object anymore
/// </summary>
public class Poolable : MonoBehaviour
{
    /// <summary>
    /// A boolean indicating if this prefab is poolable.
    /// It makes sense that it should always be true.
    /// </summary>
    public bool isPoolable;

    /// <summary>
    /// Determines whether this instance is poolable.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance is poolable; otherwise, <c>false</c>.
    /// </returns>
	public bool IsPoolable()
	{
		// Returns the public field directly, so setting it in the Inspector and calling
		// SetPoolable have the same effect.
		return isPoolable;
	}

    /// <summary>
    /// Sets the poolable.
    /// </summary>
    /// <param name='isPoolable'>
    /// If set to <c>true</c> is poolable.
    /// </param>
	public void SetPoolable(bool isPoolable)
	{
		// this. is required because the parameter shares the field's name; without it the
		// assignment would only overwrite the parameter.
		this.isPoolable = isPoolable;
	}
}
