/*
 * Moves an orthographic camera over a 2D map by dragging, with a gliding momentum after release,
 * and keeps the whole view inside Bounds. Each frame Update ignores input while the pointer is
 * over UI, otherwise reads a single touch: moving drags the camera against the finger, and
 * releasing turns the swipe into a velocity that Update keeps applying and damping. Every move
 * goes through SetPosition, which clamps via ApplyBounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class MapCamera : MonoBehaviour {
	Transform _transform;

	public Camera Camera;
	public Bounds Bounds;

    Plane planeHit;

	Vector3 v3StartPos;
	Vector3 v3LastPos;
	Vector3 v3Delta;
	float fStartTime;
	bool bTranslating;
	/// <summary>
	/// Each gliding frame multiplies the velocity by this, leaving 0.98^n after n frames, until its
	/// magnitude falls below fStopThreashold.
	/// </summary>
	public float fResistanceFactor = 0.98f;
	public float fStopThreashold = 0.01f;
	public float ScrollSensitivity = 0.008f;

	public void Awake() {
		_transform = transform;
	}

	public void SetBounds(Bounds bound) {
		Bounds = bound;
	}

	public void OnDrawGizmos() {
		Gizmos.DrawWireCube(Bounds.center, Bounds.size);
	}

	public void Update() {
		
		if(IsPointerOverUIObject()) {
			return;
		}

		HandleTouchInput();

		if (bTranslating) {
			Vector3 pos = _transform.position 
				+ v3Delta * ScrollSensitivity;

			SetPosition(pos);

			v3Delta = v3Delta * fResistanceFactor;
			if(v3Delta.magnitude < fStopThreashold) {
				bTranslating = false;
			}
		}
	}

	bool IsPointerOverUIObject() {
		// PointerEventData已继承BaseEventData
		PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
		// 将点击位置的鼠标坐标赋值给PointerEventData
		eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		List<RaycastResult> results = new List<RaycastResult>();
		// 向点击处发射射线
		EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
		// A hit from any raycaster counts as being over UI.
		return results.Count > 0;
	}

    void HandleTouchInput() {
		if (Input.touchCount == 1) {
			// 单点滑动
			Touch touch = Input.GetTouch(0);
			switch (touch.phase) {
				case TouchPhase.Began:
					bTranslating = false;
					v3StartPos = touch.position;
					v3LastPos = v3StartPos;
					fStartTime = Time.time;
					break;
				case TouchPhase.Ended:
					// The swipe runs from start to end, reversed so the camera moves against the
					// finger, and is divided by its duration and scaled to one frame; a 200 px
					// swipe in 0.5 s at 0.016 s per frame gives 6.4 px per frame.
					v3Delta = touch.position;
					//根据最后位置，初始位置，初始、结束时间计算滑动速度
					v3Delta = (v3StartPos - v3Delta)
							/ (Time.time - fStartTime)
							* Time.smoothDeltaTime;
					bTranslating = true;
					break;
				case TouchPhase.Moved:
					Vector3 nowPos = touch.position;
					_transform.Translate((v3LastPos - nowPos) * ScrollSensitivity);
					v3LastPos = nowPos;
					// Translate ignores Bounds, so the result is clamped right after.
					SetPosition(_transform.position);
					break;
			}
		}
    }


    void HandleMouseInput() {
		// 从mouse控制
		if (Input.GetMouseButtonDown(0)) {
			bTranslating = false;
			v3StartPos = Input.mousePosition;
			v3LastPos = v3StartPos;
			fStartTime = Time.time;
        }
        else if (Input.GetMouseButtonUp(0)) {
			v3Delta = Input.mousePosition;
			//根据最后位置，初始位置，初始、结束时间计算滑动速度
			v3Delta = (v3StartPos - v3Delta)
					/ (Time.time - fStartTime)
					* Time.smoothDeltaTime;
			bTranslating = true;
		}
		else if (Input.GetMouseButton(0)) {
			//移动镜头
			Vector3 nowPos = Input.mousePosition;
			_transform.Translate((v3LastPos - nowPos) * ScrollSensitivity);
			v3LastPos = nowPos;
			SetPosition(transform.position);
		}
	}


    /// <summary>
    /// 随着base的移动
    /// </summary>
	public void SetPositionFromTransfrom(Transform trans) {
		SetPosition(trans.position);
	}

	void SetPosition(Vector3 position) {
		Vector3 pos = ApplyBounds(position);
		_transform.position = pos;
	}

    private Vector3 ApplyBounds(Vector3 position) {
        // An orthographic view is twice orthographicSize tall; the width follows from the screen
        // aspect, e.g. size 5 at 1920x1080 gives 10 by about 17.8.
        float y = Camera.orthographicSize * 2; //视线的高度
        float x = Screen.width * 1.0f / Screen.height * y; //视线的宽度

        // Keeping the centre half a view inside each edge keeps the whole view in Bounds; if the
        // view is larger, the Min lines win.
        position.x = Mathf.Max(position.x, Bounds.min.x + x / 2);
        position.y = Mathf.Max(position.y, Bounds.min.y + y / 2);
        position.x = Mathf.Min(position.x, Bounds.max.x - x / 2);
        position.y = Mathf.Min(position.y, Bounds.max.y - y / 2);
        position.z = _transform.position.z;

        // A clamped y equals the edge expression exactly, so hitting the top or bottom ends the
        // glide.
        if (position.y == Bounds.min.y + y / 2 || position.y == Bounds.max.y - y / 2) {
            bTranslating = false;
        }

        return position;
    }
}
