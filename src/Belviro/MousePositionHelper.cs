using UnityEngine;

namespace Belviro
{
    public static class MousePositionHelper
    {
        /// <summary>
        /// The pointer position in screen pixels. On touch screens the engine reports the latest
        /// touch as the mouse position.
        /// </summary>
        public static Vector2 GetMousePosition()
        {
            Vector3 mousePosition = Input.mousePosition;
            return new Vector2(mousePosition.x, mousePosition.y);
        }
    }
}
