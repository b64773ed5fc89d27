/*
 * Makes a UI element draggable. Awake adds a Drag entry to the required EventTrigger, and each
 * drag event moves the RectTransform.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent( typeof( EventTrigger ) )]
public class DragComponent 
	: UnityEngine.MonoBehaviour
{
	private RectTransform rectTransform; 

    public void Awake( ) 
	{
		rectTransform = GetComponent<RectTransform>( );

		var trigger = GetComponent<EventTrigger>( );
		EventTrigger.Entry dragction = new EventTrigger.Entry( );
		dragction.eventID = EventTriggerType.Drag;
		dragction.callback.AddListener( OnDrag );
		trigger.triggers.Add( dragction );
	}

	public void OnDrag( BaseEventData eventData )
	{
		PointerEventData pointerEventData = eventData as PointerEventData;
		if ( pointerEventData == null )
		{
			return;
		}
		
		// Adds the pointer's movement since the previous drag event to x and y, and keeps z.
		UnityEngine.Vector3 pos = rectTransform.position;
		pos.x += pointerEventData.delta.x;
		pos.y += pointerEventData.delta.y;
		rectTransform.position = pos;
	}   
}
