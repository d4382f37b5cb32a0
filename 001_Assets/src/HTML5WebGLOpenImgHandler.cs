/*
 * Receives pointer-down events for its required Button; the handler is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class HTML5WebGLOpenImgHandler : MonoBehaviour, IPointerDownHandler {

    public void OnPointerDown(PointerEventData eventData) {


    }
}
