using System.Collections;
using System.IO;
using System.Text;
using Mibeza.UI;
using UnityEngine;
using UnityEngine.Serialization;

#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteInEditMode]
public class SimpleCameraScreenshot : MonoBehaviour
{
    [FormerlySerializedAs("camera")]
    public Camera captureCamera;

    [FormerlySerializedAs("outputFilename")]
    public string filenamePrefix = "";

    public string saveFolder;

    [FormerlySerializedAs( "oneGrabPerFrame" )]
    [Tooltip( "Use this if you say want the UI to adjust to a new aspect ratio between grabs" )]
    public bool recalcUI = true;
    [Tooltip( "If this is on the camera will take from the same pos/rot and fov as the main camera" )]
    public bool fromMainCamera;

    [Tooltip( "Drop in a scriptable object of screenshot formats" )]
    public ScreenshotOutputFormats screenshotFormats;
    private void Start()
    {
        if( captureCamera == null )
        {
            captureCamera = GetComponent<Camera>();
        }
    }

    private void TakeScreenshot( ScreenshotOutputFormats.Format format, string filePath )
    {
        Vector3 origPos = captureCamera.transform.position;
        Quaternion origRot = captureCamera.transform.rotation;
        float origFOV = captureCamera.fieldOfView;

        if( fromMainCamera )
        {
            captureCamera.transform.position = Camera.main.transform.position;
            captureCamera.transform.rotation = Camera.main.transform.rotation;
            captureCamera.fieldOfView = Camera.main.fieldOfView;
        }

        Color origBGColor = captureCamera.backgroundColor;

        byte[] bytes;
        if( format.alpha )
        {
            bytes = GetTransparentBackgroundScreenshotData( (int) format.resolution.x, (int) format.resolution.y );
            
        }
        else
        {
            bytes = GetScreenshotData( (int) format.resolution.x, (int) format.resolution.y, format.backgroundColor );
        }
        File.WriteAllBytes( filePath, bytes );
        Debug.Log( "Screenshot taken to " + filePath);

        captureCamera.backgroundColor = origBGColor;

        if( fromMainCamera )
        {
            captureCamera.transform.position = origPos;
            captureCamera.transform.rotation = origRot;
            captureCamera.fieldOfView = origFOV;
        }
    }

    private byte[] GetScreenshotData( int width, int height, Color backgroundColor )
    {
        RenderTexture rt = new RenderTexture( width, height, 24 );
        captureCamera.backgroundColor = backgroundColor;
        captureCamera.targetTexture = rt;
        captureCamera.Render();
        RenderTexture.active = rt;
        Texture2D blobSceenShotTexture = new Texture2D( width, height, TextureFormat.RGB24, false );
        blobSceenShotTexture.ReadPixels( new Rect( 0, 0, width, height ), 0, 0 );
        RenderTexture.active = null;
        captureCamera.targetTexture = null;
        if( Application.isPlaying ) Destroy( rt ); else DestroyImmediate( rt );

        return blobSceenShotTexture.EncodeToPNG();
    }

    public void SnapshotTo( string filePath )
    {
        if( captureCamera == null )
        {
            Debug.LogError( "captureCamera is null" );
            return;
        }

        if( screenshotFormats.formats.Length != 1 ) return;

        foreach( var format in screenshotFormats.formats )
        {
            TakeScreenshot( format, filePath );
        }
    }

    public byte[] GetTransparentBackgroundScreenshotData( int width, int height )
    {
        RenderTexture orig_targetTexture = captureCamera.targetTexture;
        CameraClearFlags orig_clearFlags = captureCamera.clearFlags;
        RenderTexture orig_RenderTexture = RenderTexture.active;

        Texture2D tex_white = new Texture2D( width, height, TextureFormat.ARGB32, false );
        Texture2D tex_black = new Texture2D( width, height, TextureFormat.ARGB32, false );
        Texture2D tex_transparent = new Texture2D( width, height, TextureFormat.ARGB32, false );

        // Must use 24-bit depth buffer to be able to fill background.
        RenderTexture render = RenderTexture.GetTemporary( width, height, 24, RenderTextureFormat.ARGB32 );
        Rect region = new Rect( 0, 0, width, height );

        RenderTexture.active = render;
        captureCamera.targetTexture = render;
        captureCamera.clearFlags = CameraClearFlags.SolidColor;

        captureCamera.backgroundColor = Color.black;

        //render with black background
        captureCamera.Render();

        //read pixels will read from the currently active render texture
        tex_black.ReadPixels( region, 0, 0 );
        tex_black.Apply();

        captureCamera.backgroundColor = Color.white;

        //render with white background
        captureCamera.Render();

        //read pixels will read from the currently active render texture
        tex_white.ReadPixels( region, 0, 0 );
        tex_white.Apply();

        // Create Alpha from the difference between black and white camera renders
        for( int y = 0; y < tex_transparent.height; ++y )
        {
            for( int x = 0; x < tex_transparent.width; ++x )
            {

                float alpha = tex_white.GetPixel( x, y ).r - tex_black.GetPixel( x, y ).r;
                alpha = 1.0f - alpha;
                Color color;
                if( alpha == 0 )
                {
                    color = Color.clear;
                }
                else
                {
                    color = tex_black.GetPixel( x, y ) / alpha;
                }

                color.a = alpha;

                tex_transparent.SetPixel( x, y, color );
            }
        }

        var data = tex_transparent.EncodeToPNG();

        // Reset
        captureCamera.clearFlags = orig_clearFlags;
        captureCamera.targetTexture = orig_targetTexture;
        RenderTexture.active = orig_RenderTexture;
        RenderTexture.ReleaseTemporary( render );

        if( Application.isPlaying )
        {
            Destroy( tex_black );
            Destroy( tex_white );
            Destroy( tex_transparent );
        }
        else
        {
            DestroyImmediate( tex_black );
            DestroyImmediate( tex_white );
            DestroyImmediate( tex_transparent );
        }

        return data;
    }

    static private string GetFilePath( string folderPath, string fileNamePrefix, ScreenshotOutputFormats.Format format )
    {
        StringBuilder filenameBuilder = new StringBuilder();
        if( !string.IsNullOrEmpty( fileNamePrefix ) )
        {
            filenameBuilder.Append( fileNamePrefix );
            filenameBuilder.Append( "_" );
        }

        if( !string.IsNullOrEmpty( format.suffix ) )
        {
            filenameBuilder.Append( format.suffix );
            filenameBuilder.Append( "_" );
        }

        string timestamp = System.DateTime.Now.ToString( "yyyy-dd-MM_HHmm" );
        filenameBuilder.Append( string.Format( "{0}x{1}_{2}.png", format.resolution.x, format.resolution.y, timestamp ) );

        return Path.Combine( folderPath, filenameBuilder.ToString() );
    }

    IEnumerator SnapshotCR()
    {
        Time.timeScale = 0;

        foreach( var format in screenshotFormats.formats )
        {
            ScreenSizeReporter.SetWidthHeightOverride( (int) format.resolution.x, (int) format.resolution.y );
            yield return new WaitForEndOfFrame();   // The GetPlayerAspectRatio probably needs an extra frame
            yield return new WaitForEndOfFrame();   // but I'm not worried about it since theoretically we're grabbing a thumbnail version of what was rendered last frame (I'm hoping).

            string filePath = GetFilePath( saveFolder, filenamePrefix, format );

            TakeScreenshot( format, filePath );
        }

        ScreenSizeReporter.ClearOverride();
        Time.timeScale = 1;
    }

    public void Snapshot()
    {
        if( captureCamera == null )
        {
            Debug.LogError( "captureCamera is null" );
            return;
        }

        if( Application.isPlaying && recalcUI )
        {
            StartCoroutine( SnapshotCR() );
            return;
        }

        // Otherwise do it immediately...
        foreach( var format in screenshotFormats.formats )
        {
            string filePath = GetFilePath( saveFolder, filenamePrefix, format );

            TakeScreenshot( format, filePath );
        }
    }

#if UNITY_EDITOR
    [CustomEditor( typeof( SimpleCameraScreenshot ) )]
    class ProgressScreenshotEditor : Editor
    {
        public override void OnInspectorGUI()
        {
            base.OnInspectorGUI();

            var comp = (SimpleCameraScreenshot) target;

            if( GUILayout.Button( "Save" ) )
            {
                comp.Snapshot();
            }
        }
    }
#endif
}
