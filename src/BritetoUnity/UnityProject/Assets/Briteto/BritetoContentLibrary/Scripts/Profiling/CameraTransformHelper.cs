/*
 * Shows the main camera's position, its rotation with a compass heading, its field of view and the
 * time scale, on a Text label, a text add-on, or both. Start marks the object to survive scene
 * loads and looks up both labels on this object. Each Update fetches the camera named "MainCamera"
 * from BritetoCameraManager until it has one, then rebuilds the display string in a reused
 * StringBuilder.
 */
using System.Text;
using UnityEngine;
using Briteto.ContentLibrary.CameraModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine.UI;

/// <summary>
/// Simple helper for getting camera transformation information
/// </summary>
public class CameraTransformHelper : Singleton<CameraTransformHelper>
{
    private StringBuilder sb = new StringBuilder();

    public Text Label;
    public BritetoTextMeshProAddOn TMPText;

    private Transform mainCameraTransform;
    private Camera mainCamera;

    bool isActivated = true;

    void Start()
    {
        DontDestroy();

        // These lookups overwrite any values assigned in the Inspector, and leave a field null if
        // its component is absent.
        Label = GetComponent<Text>();
        TMPText = GetComponentInChildren<BritetoTextMeshProAddOn>();
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected override void OnEnable()
    {

    }

    protected override void OnDisable()
    {

    }

    public void Update()
    {
        if (!gameObject.activeSelf) return;

        // The camera lookup repeats every frame while the manager or the camera is missing. Once
        // cached, it is fetched again only if the transform compares equal to null, as a destroyed
        // Unity object does.
        if (mainCameraTransform == null)
        {
            if (BritetoCameraManager.Instance == null) return;

            mainCamera = BritetoCameraManager.Instance.GetCamera("MainCamera");

            if (mainCamera)
            {
                mainCameraTransform = mainCamera.transform;
            }
        }
        if (isActivated && mainCameraTransform != null)
        {
            float euY = mainCameraTransform.eulerAngles.y;
            string dir = "";

            // eulerAngles.y lies in [0, 360), and each compass point covers a 45-degree sector
            // centred on it. For example, 100 falls in 67.5–112.5 and gives E, while 350 reaches
            // the final else and gives N.
            if (euY < 22.5f)
            {
                dir = "N";
            }
            else if (euY < 67.5f)
            {
                dir = "NE";
            }
            else if (euY < 112.5f)
            {
                dir = "E";
            }
            else if (euY < 157.5f)
            {
                dir = "SE";
            }
            else if (euY < 202.5f)
            {
                dir = "S";
            }
            else if (euY < 247.5f)
            {
                dir = "SW";
            }
            else if (euY < 292.5f)
            {
                dir = "W";
            }
            else if (euY < 337.5f)
            {
                dir = "NW";
            }
            else
            {
                dir = "N";
            }

            // Setting Length to 0 empties the builder but keeps its buffer for the next frame.
            sb.Length = 0;
            sb.AppendFormat("Cam position: {0:F2}, {1:F2}, {2:F2}\n", mainCameraTransform.position.x,
                mainCameraTransform.position.y, mainCameraTransform.position.z);
            // mainCamera is safe to use here because it was cached together with its transform.
            sb.AppendFormat("Cam rotation: {0:F2}, {1:F2}, {2:F2} ({3})\nCam FOV: {4:F0} degrees\n", mainCameraTransform.eulerAngles.x,
                mainCameraTransform.eulerAngles.y, mainCameraTransform.eulerAngles.z, dir, mainCamera.fieldOfView);
            sb.AppendFormat("Time Scale: {0:F3}x", Time.timeScale);

            if (Label != null || TMPText != null)
            {
                // Both labels are set to white on every frame they are written.
                Color c = Color.white;

                if (Label != null)
                {
                    Label.text = sb.ToString();
                    Label.color = c;
                }

                if (TMPText != null)
                {
                    TMPText.SetText(sb.ToString(), false);
                    TMPText.TextComponent.color = c;
                }
            }
        }
    }
}
