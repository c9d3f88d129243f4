/*
 * Draws a 3D preview of the current unit inside a WinForms UserControl that hosts a QmdControl.
 * Assigning Ahu redraws only after PreviewViewLoaded has been set, and UpdatePreview decodes the
 * unit's base64 geometry model, loads it into a picture model and draws the upper view. A static
 * lock makes sure only one drawing runs at a time across every preview instance.
 */
using System;
using System.IO;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit.UI;
using Welvidor.WPFAPI.ViewModels;
using Qdraw;
using System.Windows.Forms;

namespace BelviLix.Plugins.ViewModels
{
    public class PreviewViewModel : VMBase
    {
        /// <summary>
        /// Static, so every preview instance shares this single lock.
        /// </summary>
        private static object updatePreviewLocker = new object();
        private readonly QmdControl qmdControl;
        private UserControl hostingUserControl;
        private PluginAhu ahu;

        public PreviewViewModel()
        {
            // Starts false, so Ahu assignments before the view has loaded only store the unit.
            PreviewViewLoaded = false;

            hostingUserControl = new UserControl();
            qmdControl = new QmdControl(hostingUserControl);

            // No unit is set yet, so this call returns right away.
            UpdatePreview();
        }

        public bool PreviewViewLoaded { get; set; }


        public PluginAhu Ahu
        {
            get { return ahu; }
            set
            {
                // Assigning the same unit again does nothing.
                if (ahu != value)
                {
                    ahu = value;
                    if (PreviewViewLoaded)
                    {
                        UpdatePreview();
                    }
                }
            }
        }

        public UserControl GraphicsPreviewControl
        {
            get { return hostingUserControl; }
            set { hostingUserControl = value; }
        }

        /// <summary>
        /// Only drops the reference to the hosting control; returns false if that throws.
        /// </summary>
        public bool Dispose()
        {
            try
            {
                GraphicsPreviewControl = null;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void UpdatePreview()
        {
            // Nothing is drawn without a unit or with an empty model string, and the previous
            // drawing stays.
            if (ahu == null || String.IsNullOrEmpty(ahu.GmModel.Model)) return;
            lock (updatePreviewLocker)
            {
                C3dGmodel pictureModel = new C3dGmodel();

                MemoryStream ms = new MemoryStream();
                // A string that is not valid base64, or a model that fails to load, ends the
                // update without drawing.
                if (ReadStream(ref ms, ahu.GmModel.Model) == false)
                    return;
                if (!pictureModel.setGmModel(ms))
                    return;

                // A new geometry is created for each drawing, so no earlier model carries over.
                qmdControl.C3dGeometry = new C3dGeometry();
                qmdControl.C3dGeometry.setPictureModel(pictureModel);
                qmdControl.DrawModel(viewMode.upperView, true);
            }
        }

        /// <summary>
        /// Writes the decoded bytes into the stream passed in and reports any decoding error as
        /// false.
        /// </summary>
        private bool ReadStream(ref MemoryStream ms, string gmModel)
        {
            try
            {
                byte[] array = Convert.FromBase64String(gmModel);
                ms.Write(array, 0, array.Length);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
