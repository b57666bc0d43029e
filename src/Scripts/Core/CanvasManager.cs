/*
 * Maps canvases by their CanvasIdHash so code holding only the hash can fetch the canvas through
 * GetCanvas.
 */
using System.Collections.Generic;
using Briteto.ContentLibrary.UIModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.ContentLibrary
{
    public class BritetoCanvasManager : Singleton<BritetoCanvasManager>
    {
        private Dictionary<int, BritetoCanvas> canvasDictonary = new Dictionary<int, BritetoCanvas>();


        public BritetoCanvas GetCanvas(int canvasHash)
        {
            BritetoCanvas canvas = null;
            // An unknown hash yields null rather than an exception.
            if (canvasDictonary.ContainsKey(canvasHash))
            {
                canvas = canvasDictonary[canvasHash];
            }
            return canvas;
        }

        public void RegisterCanvas(BritetoCanvas canvas)
        {
            if (canvas != null)
            {
                // Add throws if the same hash is already registered; a null canvas is skipped here
                // and in UnregisterCanvas.
                canvasDictonary.Add(canvas.CanvasIdHash, canvas);
            }
        }

        public void UnregisterCanvas(BritetoCanvas canvas)
        {
            if (canvas != null)
            {
                canvasDictonary.Remove(canvas.CanvasIdHash);
            }
        }
    }
}
