using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This script deactivates supplied objects.
/// </summary>
public class CarScriptToDeativate : MonoBehaviour
{
	/* ///////////////////////////////////////////////// *
	 * Instance Variables
	 * ///////////////////////////////////////////////// */
	
	public List<GameObject> componentsToDeactivate = new List<GameObject>( );
	
	
	
	/* ///////////////////////////////////////////////// *
	 * Functions
	 * ///////////////////////////////////////////////// */
	
	
	/// <summary>
	/// Deactivates objects.
	/// </summary>
	public void DeactivateComponents( )
	{
		// A null or destroyed entry throws and leaves the rest active. This method never
		// reactivates anything.
		for(int i = 0; i < componentsToDeactivate.Count; i++)
		{
			componentsToDeactivate[i].SetActive( false );
		}
	}
	
} // End of class
