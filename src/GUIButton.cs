/*
 * Plays press and release animations on mouse input, and invokes events when a click ends on this
 * object unless the pointer is over a UI element.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GUIButton : MonoBehaviour 
{
	private Animator anim;
	[HideInInspector]
	public UnityEngine.Events.UnityEvent events;

	private void Awake()
	{
		anim = GetComponent<Animator>();	
		events.RemoveAllListeners();
	}
	void OnMouseDown()
	{
		anim.Play( "Pressed" );
	}
	
	void OnMouseUp()
	{
		anim.Play( "Disabled" );
	}
	
	void OnMouseUpAsButton()
	{	
		if(EventSystem.current.IsPointerOverGameObject()) 
		{
			return;			
		}
		
		events.Invoke();		
	}
}
