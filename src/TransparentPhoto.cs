/*
 * Renders objects through renderCam into an offscreen RenderTexture and writes PNG files under
 * saveFolder. CreatePreviewImage runs MakeImg over Prefabs one index at a time. Each step places
 * or activates the object, can frame the camera on its renderer bounds, waits, renders through
 * ExportFrame and CreateTexture, then encodes, saves and cleans up before it starts the next
 * index. TransparentScreenShot uses the same render and save path for the current view, and
 * SimpleScreenShot hands the capture to ScreenCapture. The renderTexture field must be created
 * before ExportFrame runs, because both ExportFrame and CreateTexture read it.
 */
using System.Collections;
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class TransparentPhoto : MonoBehaviour
{
    public Camera renderCam;

    /// <summary>
    /// Created anew for each capture and destroyed right after encoding, so it only holds a value
    /// during a capture.
    /// </summary>
    private RenderTexture renderTexture;


    [Tooltip("Adjust the camera position automatically")]
    public bool adjustCamera = true;
    [Tooltip("Give time to load shaders and warmup animations and particles")]
    public float warmUpTime = 0.1f;

    public bool useScreenSize;
    public int FrameWidth = 256;
    public int FrameHeight = 256;
    public bool addIndexAsPrefix = true;
    public string saveFolder = "/Sprites/Thumbnails/";
    public float adjustDistance = 1.0f;
    public float margin = 10.0f;
    public CameraClearFlags cameraClearFlags = CameraClearFlags.Depth;
    public Vector3 initialRotation;
    public GameObject[] Prefabs;
    private Bounds m_bounds;
    /// <summary>
    /// When true, each prefab is instantiated at the origin with initialRotation and destroyed
    /// after capture. When false, the Prefabs entries are scene objects that are activated for the
    /// capture and then deactivated.
    /// </summary>
    public bool instantiate;
    /// <summary>
    /// Creates a thumbnail image for each prefab in turn.
    /// </summary>
    public void CreatePreviewImage()
    {
        if (!renderCam)
        {
            renderCam = Camera.main;
        }
        // Capture starts at index 0, and each step starts the next one itself.
        StartCoroutine(MakeImg(0));
    }


    IEnumerator MakeImg(int index)
    {
        Debug.Log("Working");

        // Prefabs needs at least one entry, because index 0 is read here.
        var go = instantiate ?
            Instantiate(Prefabs[index], Vector3.zero, Quaternion.Euler(initialRotation)) :
            Prefabs[index];

        if (!instantiate)
            go.SetActive(true);

        if (adjustCamera)
        {
            // Waits for the end of the frame so the bounds are measured after the object has gone
            // through a frame.
            yield return new WaitForEndOfFrame();
            m_bounds = GetMaxBounds(go);
            var h = m_bounds.size.y;
            var w = m_bounds.size.x;
            if(renderCam.orthographic)
            {
                var newPos = m_bounds.center;
                // Centres the camera on the bounds in x and y and fixes its depth at -3.
                newPos.z = -3;
                renderCam.transform.position = newPos;
                // orthographicSize is half the visible height. The larger of width and height is
                // used, e.g. w=2, h=4 gives size 4, showing 8 units vertically.
                if (w > h) renderCam.orthographicSize = w;
                else renderCam.orthographicSize = h;
            }
            else
            {
                Bounds bounds = GetMaxBounds(go);

                float screenMargin = 0f;
                
                Vector3 boxSize = bounds.max - bounds.min;
                float largestSide = Mathf.Max(new float[] { boxSize.x, boxSize.y, boxSize.z });
                // This is the visible height at a distance of one unit, 2·tan(fov/2), e.g. about
                // 1.155 for a 60-degree field of view.
                float frustumHeight = 2.0f * Mathf.Tan(renderCam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                
                // With screenMargin at 0 this term is 0, so the distance equals the largest side:
                // a 2-unit object puts the camera 2 units back.
                float distance = screenMargin * largestSide / frustumHeight;

                distance += 1.0f * largestSide;
                
                // The camera moves back along its own forward direction, so its rotation stays as
                // it was.
                renderCam.transform.position = bounds.center - distance * renderCam.transform.forward;

            }
        }
        // Real time is used so the warm-up still passes when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(warmUpTime);

        yield return new WaitForEndOfFrame();

        if (useScreenSize)
        {
            // This overwrites the frame fields for good, not just for this capture.
            FrameWidth = Screen.width;
            FrameHeight = Screen.height;
        }

        // ARGB32 keeps an alpha channel, and the 16-bit depth buffer lets the camera depth-test
        // while it renders here.
        renderTexture = new RenderTexture(FrameWidth, FrameHeight, 16, RenderTextureFormat.ARGB32);

        renderTexture.useMipMap = false;
        renderTexture.filterMode = FilterMode.Point;
        renderTexture.anisoLevel = 0;
        renderTexture.antiAliasing = 1;
        renderTexture.wrapMode = TextureWrapMode.Clamp;

        RenderTexture.active = renderTexture;
        // Clears the texture to transparent so pixels the camera doesn't draw keep alpha 0 in the
        // PNG.
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = null;

        ExportFrame(out Texture2D capturedImage);

        var capturedImageInBytes = capturedImage.EncodeToPNG();
        // DestroyImmediate is used because this also runs in edit mode, where Destroy can't be
        // used.
        DestroyImmediate(capturedImage);
        DestroyImmediate(renderTexture);

        // For example, index 3 and a prefab named Tree give 3_Tree_thumb.png.
        string fileName = (addIndexAsPrefix ? index.ToString() + "_" : "") + Prefabs[index].name + "_thumb";

        // The path is built by plain concatenation, so saveFolder needs its leading and trailing
        // slashes.
        string path = Application.dataPath + saveFolder + fileName + ".png";

        if (!Directory.Exists(Application.dataPath + saveFolder))
        {
            Directory.CreateDirectory(Application.dataPath + saveFolder);
        }
        Debug.Log(path);
        File.WriteAllBytes(path, capturedImageInBytes);


        if (instantiate)
        {
            // Destroy works only in play mode, so edit mode falls back to DestroyImmediate.
            if (Application.isPlaying)
                Destroy(go);
            else
                DestroyImmediate(go);
        }
        else
        {
            go.SetActive(false);
        }

        yield return new WaitForEndOfFrame();

        // Each step starts the next one, so three prefabs are captured as 0, 1 and 2, and the
        // chain stops after the last.
        if (index < Prefabs.Length - 1)
            StartCoroutine(MakeImg(++index));
    }

    /// <summary>
    /// Projects every mesh vertex to screen space, flips y to a top-left origin, and then widens
    /// the rect by margin on each side. The object needs a MeshFilter.
    /// </summary>
    Rect BoundsToRect(GameObject go)
    {
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        var vertices = mesh.vertices;
        for (var i = 0; i < vertices.Length; i++)
        {
            vertices[i] = go.transform.TransformPoint(vertices[i]);
            vertices[i] = renderCam.WorldToScreenPoint(vertices[i]);
            // Screen y grows upward and GUI y grows downward, so y is mirrored by the screen
            // height.
            vertices[i].y = Screen.height - vertices[i].y;
        }

        var min = vertices[0];
        var max = vertices[0];

        for (var i = 1; i < vertices.Length; i++)
        {
            min = Vector3.Min(min, vertices[i]);
            max = Vector3.Max(max, vertices[i]);
        }

        var r = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        // Each side moves out by margin, so a margin of 10 makes the rect 20 wider and 20 taller.
        r.xMin -= margin;
        r.xMax += margin;
        r.yMin -= margin;
        r.yMax += margin;
        return r;
    }


    /// <summary>
    /// Unscaled and without any effect screen shot 
    /// </summary>
    public void SimpleScreenShot()
    {
        StartCoroutine(SimpleScreenShotIE());
    }

    IEnumerator SimpleScreenShotIE()
    {
        // The file-time number gives each screenshot a timestamped name.
        string fileName = string.Format("ScreenShot_{0}", System.DateTime.Now.ToFileTime());

        var path = Application.dataPath + saveFolder + fileName + ".png";
        if (!Directory.Exists(Application.dataPath + saveFolder))
        {
            Directory.CreateDirectory(Application.dataPath + saveFolder);
        }

        ScreenCapture.CaptureScreenshot(path);

        yield return new WaitForSecondsRealtime(0.1f);
    }

    /// <summary>
    /// Screen shot with transparency, taken at the end of the frame.
    /// </summary>
    public void TransparentScreenShot(bool localPath = true)
    {
        StartCoroutine(ScreenShot(localPath));
    }
    IEnumerator ScreenShot(bool localPath)
    {
        // Waits for the end of the frame so the scene has finished its frame before the extra
        // render.
        yield return new WaitForEndOfFrame();
        if (useScreenSize)
        {
            FrameWidth = Screen.width;
            FrameHeight = Screen.height;
        }


        renderTexture = new RenderTexture(FrameWidth, FrameHeight, 16, RenderTextureFormat.ARGB32);

        renderTexture.useMipMap = false;
        renderTexture.filterMode = FilterMode.Point;
        renderTexture.anisoLevel = 0;
        renderTexture.antiAliasing = 1;
        renderTexture.wrapMode = TextureWrapMode.Clamp;

        RenderTexture.active = renderTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = null;

        ExportFrame(out Texture2D capturedImage);

        var capturedImageInBytes = capturedImage.EncodeToPNG();
        DestroyImmediate(capturedImage);
        DestroyImmediate(renderTexture);

        string fileName = string.Format("ScreenShot_{0}", System.DateTime.Now.ToFileTime());

        // localPath picks the project's data folder; otherwise the per-user persistent data folder
        // is used.
        var path = (localPath ? Application.dataPath : Application.persistentDataPath)
            + saveFolder + fileName + ".png";

        if (!Directory.Exists((localPath ? Application.dataPath : Application.persistentDataPath) + saveFolder))
        {
            Directory.CreateDirectory((localPath ? Application.dataPath : Application.persistentDataPath) + saveFolder);
        }
        Debug.Log(path);
        File.WriteAllBytes(path, capturedImageInBytes);

        yield return new WaitForSecondsRealtime(0.1f);
    }


    void ExportFrame(out Texture2D capturedImage)
    {
        var old = renderCam.clearFlags;
        // The clear flags and target texture are swapped only for this one render and then
        // restored, so the camera's normal output is not changed.
        renderCam.clearFlags = cameraClearFlags;
        renderCam.targetTexture = renderTexture;
        renderCam.Render();
        renderCam.targetTexture = null;
        renderCam.clearFlags = old;

        CreateTexture(out capturedImage);
    }

    /// <summary>
    /// ReadPixels copies from RenderTexture.active, so the render texture is made active first and
    /// reset to null afterwards. The read size has to match the size the render texture was made
    /// with.
    /// </summary>
    void CreateTexture(out Texture2D capturedImage)
    {
        RenderTexture.active = renderTexture;
        if (useScreenSize)
        {
            FrameWidth = Screen.width;
            FrameHeight = Screen.height;
        }
        capturedImage = new Texture2D(FrameWidth, FrameHeight, TextureFormat.ARGB32, false);
        capturedImage.ReadPixels(new Rect(0, 0, FrameWidth, FrameHeight), 0, 0);
        capturedImage.Apply();

        RenderTexture.active = null;
    }

    Bounds GetMaxBounds(GameObject g)
    {
        var renderers = g.GetComponentsInChildren<Renderer>();

        // With no renderers the result is an empty Bounds at the origin.
        if (renderers.Length == 0)
            return new Bounds();


        // Starting from the first renderer's box keeps the origin out of the merged bounds.
        var b = CalculateBoundingBox(renderers[0].gameObject);

        foreach (var r in renderers)
            b.Encapsulate(CalculateBoundingBox(r.gameObject));

        return b;

    }

    /// <summary>
    /// Projects the eight corners of the box through Camera.main and keeps their smallest and
    /// largest GUI coordinates. The result is a top-left-origin rect that encloses the box on
    /// screen.
    /// </summary>
    public static Rect GUIRectWithObject(Bounds bounds)
    {
        Vector3 center = bounds.center;
        Vector3 extents = bounds.extents;
        Vector2[] corners = new Vector2[]
        {
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z)),
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z)),
            WorldToGUIPoint(new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z)),
            WorldToGUIPoint(new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z))
        };
        Vector2 min = corners[0];
        Vector2 max = corners[0];
        foreach (Vector2 v in corners)
        {
            min = Vector2.Min(min, v);
            max = Vector2.Max(max, v);
        }
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }
    public static Vector2 WorldToGUIPoint(Vector3 world)
    {
        Vector2 result = Camera.main.WorldToScreenPoint(world);
        // Converts Unity's bottom-up screen y into GUI top-down y, e.g. y 100 on a 1080-pixel
        // screen becomes 980.
        result.y = Screen.height - result.y;
        return result;
    }

    /// <summary>
    /// Builds a world-space box from a mesh's transformed vertices, using the MeshFilter mesh first
    /// and the SkinnedMeshRenderer mesh otherwise. A null object, a missing mesh or a mesh without
    /// vertices is logged, and a unit-size box is returned instead.
    /// </summary>
    public static Bounds CalculateBoundingBox(GameObject aObj)
    {
        if (aObj == null)
        {
            Debug.LogError("CalculateBoundingBox: object is null");
            return new Bounds(Vector3.zero, Vector3.one);
        }
        Transform transform = aObj.transform;
        Mesh mesh = null;
        MeshFilter meshFilter = aObj.GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            mesh = meshFilter.sharedMesh;
        }
        else
        {
            SkinnedMeshRenderer skinnedMeshRenderer = aObj.GetComponent<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null)
            {
                mesh = skinnedMeshRenderer.sharedMesh;
            }
        }
        if (mesh == null)
        {
            Debug.LogError("CalculateBoundingBox: no mesh found on the given object");
            return new Bounds(aObj.transform.position, Vector3.one);
        }
        Vector3[] vertices = mesh.vertices;
        if (vertices.Length == 0)
        {
            Debug.LogError("CalculateBoundingBox: mesh doesn't have vertices");
            return new Bounds(aObj.transform.position, Vector3.one);
        }
        // Each vertex is transformed before the per-axis minimum and maximum are taken, so
        // rotation and scale are reflected in the world-space box.
        Vector3 min = transform.TransformPoint(vertices[0]);
        Vector3 max = min;
        for (int i = 1; i < vertices.Length; i++)
        {
            Vector3 point = transform.TransformPoint(vertices[i]);
            for (int j = 0; j < 3; j++)
            {
                if (point[j] > max[j])
                {
                    max[j] = point[j];
                }
                if (point[j] < min[j])
                {
                    min[j] = point[j];
                }
            }
        }
        Bounds result = default(Bounds);
        result.SetMinMax(min, max);
        return result;
    }

}
