/*
 * Computes render buffer sizes and viewport rectangles from a camera's pixel size or a texture
 * descriptor. Each public overload extracts the width and height and forwards them to a private
 * int2 version. That version asks PlatformManager for the base buffer and viewport sizes once it
 * is initialized, and otherwise uses the input size unchanged.
 */
using UnityEngine;
using BitCode;
using Welbelor.Platform;
using Unity.Mathematics;

namespace RenmeVia
{
    public static class DynamicResolutionSystem
    {
        /// <summary>
        /// Fixed at 1.0, so it currently leaves the viewport width and height unchanged.
        /// </summary>
        public static float RenderScale => 1.0f;

        public static int2 GetSizeForBuffer(RenderTextureDescriptor rtDescriptor, float bufferScaleFactor = 1.0f)
        {
            return GetSizeForBuffer(new int2(rtDescriptor.width, rtDescriptor.height), bufferScaleFactor);
        }
        
        public static int2 GetSizeForBuffer(Camera camera, float bufferScaleFactor = 1.0f)
        {
            return GetSizeForBuffer(new int2(camera.pixelWidth, camera.pixelHeight), bufferScaleFactor);
        }

        public static Rect GetViewportForBuffer(RenderTextureDescriptor rtDescriptor, float bufferScaleFactor = 1.0f)
        {
            return GetViewportForBuffer(new int2(rtDescriptor.width, rtDescriptor.height), bufferScaleFactor);
        }
        
        public static Rect GetViewportForBuffer(Camera camera, float bufferScaleFactor = 1.0f)
        {
            return GetViewportForBuffer(new int2(camera.pixelWidth, camera.pixelHeight), bufferScaleFactor);
        }
        
        private static Rect GetViewportForBuffer(int2 baseSize, float bufferScaleFactor)
        {
            int2 baseBufferSize = PlatformManager.Initialized ? PlatformManager.Instance.GetBaseBufferSize(baseSize) : baseSize;
            int2 viewportSize = PlatformManager.Initialized ? PlatformManager.Instance.GetViewportSize(baseSize) : baseSize;

            // note that we want the base buffer size here. we only scale the viewport to make up for the block the scaled buffer size introduces
            // we do not cut off further.
            int2 scaledBaseBufferSize = (int2)((float2)baseBufferSize * bufferScaleFactor);
            int2 scaledViewportSize = (int2)((float2)viewportSize * bufferScaleFactor);
            // The casts truncate: a 1920x1080 viewport at a factor of 0.5 gives 960x540.
            int height = (int)(scaledViewportSize.y * RenderScale);
            int width = (int)(scaledViewportSize.x * RenderScale);
            // With a bottom-origin UV convention, the viewport starts at the buffer's origin.
            if (!SystemInfo.graphicsUVStartsAtTop)
            {
                return new Rect(0.0f, 0.0f, width, height);   
            }
            
            // With a top-origin convention, y is offset so the viewport sits against the far edge
            // of the scaled buffer: a buffer 540 tall with a viewport 500 tall gives y = 40.
            return new Rect(0.0f, scaledBaseBufferSize.y - height, width, height); 
        }
        
        private static int2 GetSizeForBuffer(int2 baseSize, float bufferScaleFactor)
        {
            // The platform adjustment is applied first, and the factor is applied after it, with
            // each axis truncated toward zero.
            baseSize = PlatformManager.Initialized ? PlatformManager.Instance.GetBaseBufferSize(baseSize) : baseSize;
            
            return new int2(
                (int)(baseSize.x * bufferScaleFactor),
                (int)(baseSize.y * bufferScaleFactor));
        }
    }
}
