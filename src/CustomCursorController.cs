using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws a UI hand in place of the system cursor, dimmed in the bottom strip where clicks are not
/// accepted.
/// </summary>
public class CustomCursorController : MonoBehaviour
{
    /// <summary>
    /// The fraction of screen height, measured from the bottom, that sits outside the click zone.
    /// </summary>
    [SerializeField] private float clickZoneThreshold = 0.2f; // Bottom 20% of the screen is not clickable
    
    [Header("Cursor Settings")]
    [SerializeField] private Image handCursor;
    [SerializeField] private Image arrowIndicator;
    
    [Header("Visual Settings")]
    [SerializeField] private float activeAlpha = 1.0f;
    [SerializeField] private float inactiveAlpha = 0.3f;
    [SerializeField] private float activeScale = 1.15f;
    [SerializeField] private float inactiveScale = 1.0f;
    [SerializeField] private Vector2 cursorSize = new Vector2(200, 200);
    
    [Header("Animation Settings")]
    [SerializeField] private float transitionSpeed = 5f;
    [SerializeField] private float arrowDistance = 100f; // Distance between cursor and arrow
    
    private RectTransform handRectTransform;
    private RectTransform arrowRectTransform;
    private RectTransform canvasRectTransform;
    private Canvas canvas;
    private bool isInClickZone;
    private float currentAlpha;
    private float currentScale;
    
    void Start()
    {
        if (GameController.Instance.Tut1Running || GameController.Instance.Tut2Running || GameController.Instance.Tut3Running)
        {
            // The system cursor stays visible while any tutorial runs.
            Cursor.visible = true;//Needed for testing in editor on macOS
            if (handCursor != null) handCursor.gameObject.SetActive(false);
            arrowIndicator.gameObject.SetActive(false);
            return;
        }

        // Hide the system cursor
        Cursor.visible = false;
        
        // Initialize hand cursor RectTransform
        if (handCursor != null)
        {
            handRectTransform = handCursor.GetComponent<RectTransform>();
            handRectTransform.sizeDelta = cursorSize;
            // Set stable positioning - center anchor
            handRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            handRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            handRectTransform.pivot = new Vector2(0.5f, 0.5f);
        }
        
        // Initialize arrow indicator RectTransform
        if (arrowIndicator != null)
        {
            arrowRectTransform = arrowIndicator.GetComponent<RectTransform>();
            arrowRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            arrowRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            arrowRectTransform.pivot = new Vector2(0.5f, 0.5f);
        }
        
        // Find the canvas
        canvas = GetComponentInParent<Canvas>();
        // Falls back to the hand image's canvas when this object has none above it.
        if (canvas == null && handCursor != null)
        {
            canvas = handCursor.GetComponentInParent<Canvas>();
        }
        
        if (canvas != null)
        {
            canvasRectTransform = canvas.GetComponent<RectTransform>();
        }
        
        // Initialize visual state
        currentAlpha = inactiveAlpha;
        currentScale = inactiveScale;
    }
    
    void Update()
    {
        // Tutorials or a missing hand or canvas show the system cursor and hide the custom ones
        // every frame.
        if (GameController.Instance.Tut1Running || GameController.Instance.Tut2Running || GameController.Instance.Tut3Running || handCursor == null || canvas == null)
        {
            Cursor.visible = true;//Needed for testing in editor on macOS
            if (handCursor != null) handCursor.gameObject.SetActive(false);
            arrowIndicator.gameObject.SetActive(false);
            return;
        }
        
        // Get mouse position in canvas space
        Vector2 mousePosition = GetMousePositionInCanvas();
        
        // Update hand cursor position
        handRectTransform.anchoredPosition = mousePosition;
        
        // Check if in click zone (above the bottom 20% of screen)
        float normalizedY = Input.mousePosition.y / Screen.height;
        // With 0.2 on a 1000 px tall screen, mouse y of 200 or more is inside the click zone.
        isInClickZone = normalizedY >= clickZoneThreshold;
        
        // Update visual state
        UpdateCursorVisuals();
        
        // Update arrow position and rotation
        UpdateArrowIndicator(mousePosition);
    }
    
    Vector2 GetMousePositionInCanvas()
    {
        Vector2 screenPoint = Input.mousePosition;
        // Positive values shift the hand below the true mouse point.
        float yOffset = 10f; // Adjust this value to move cursor down (positive) or up (negative)
        
        // For Screen Space - Overlay canvas
        if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
        {
            // Direct conversion for overlay canvas
            return new Vector2(
                screenPoint.x - (Screen.width * 0.5f),
                screenPoint.y - (Screen.height * 0.5f) - yOffset
            );
        }
        else
        {
            // Fallback (shouldn't be needed since we're forcing overlay mode)
            return new Vector2(
                screenPoint.x - (Screen.width * 0.5f),
                screenPoint.y - (Screen.height * 0.5f) - yOffset
            );
        }
    }
    
    void UpdateCursorVisuals()
    {
        // Determine target values
        float targetAlpha = isInClickZone ? activeAlpha : inactiveAlpha;
        float targetScale = isInClickZone ? activeScale : inactiveScale;
        
        // Smoothly transition alpha
        currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.unscaledDeltaTime * transitionSpeed);
        Color cursorColor = handCursor.color;
        cursorColor.a = currentAlpha;
        handCursor.color = cursorColor;
        
        // Smoothly transition scale
        currentScale = Mathf.Lerp(currentScale, targetScale, Time.unscaledDeltaTime * transitionSpeed);
        handRectTransform.localScale = Vector3.one * currentScale;
    }
    
    void UpdateArrowIndicator(Vector2 cursorPosition)
    {
        if (arrowIndicator == null)
        {
            return;
        }
        
        // Only show arrow when cursor is in the bottom zone (outside click zone)
        arrowIndicator.gameObject.SetActive(!isInClickZone);
        
        if (!isInClickZone)
        {
            // Calculate direction from cursor to center (0,0 in canvas space)
            Vector2 center = Vector2.zero;
            // At the exact centre, normalized returns zero, so the arrow sits on the cursor
            // pointing to the right minus 90 degrees.
            Vector2 directionToCenter = (center - cursorPosition).normalized;
            
            // Position arrow at a fixed distance from cursor towards center
            Vector2 arrowPosition = cursorPosition + (directionToCenter * arrowDistance);
            arrowRectTransform.anchoredPosition = arrowPosition;
            
            // Calculate rotation to point towards center (like a compass)
            float angle = Mathf.Atan2(directionToCenter.y, directionToCenter.x) * Mathf.Rad2Deg;
            // The minus 90 suggests the arrow sprite's art points up.
            arrowRectTransform.rotation = Quaternion.Euler(0, 0, angle - 90);
        }
    }
    
    void OnDestroy()
    {
        // Restore cursor when this component is destroyed
        Cursor.visible = true;
    }
    
    void OnDisable()
    {
        // Restore cursor when disabled
        Cursor.visible = true;
    }
    
    void OnEnable()
    {
        // Hide cursor when enabled
        Cursor.visible = false;
    }
    
    void OnApplicationFocus(bool hasFocus)
    {
        // Ensure cursor state is correct when focus changes
        if (hasFocus && enabled)
        {
            Cursor.visible = false;
        }
    }
    
    // Public method to check if player can shoot
    public bool IsInClickZone()
    {
        return isInClickZone;
    }
    
    // Public method to get normalized mouse position (useful for shooting direction)
    public Vector2 GetNormalizedMousePosition()
    {
        return new Vector2(
            Input.mousePosition.x / Screen.width,
            Input.mousePosition.y / Screen.height
        );
    }
    
    // Debug visualization in Scene view
    void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        
        // Draw click zone threshold line
        Vector3 lineStart = new Vector3(0, Screen.height * clickZoneThreshold, 0);
        Vector3 lineEnd = new Vector3(Screen.width, Screen.height * clickZoneThreshold, 0);
        Gizmos.color = isInClickZone ? Color.green : Color.red;
        Gizmos.DrawLine(lineStart, lineEnd);
    }
}
