// Stand-in for the maker's Qdraw 3D preview renderer: reads the geometry model that PluginAhu.CreateGmModel writes
// and draws the outline of each part from above onto the host control. No shading, no other views.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Qdraw
{
    public enum viewMode
    {
        upperView
    }

    /// <summary> A geometry model: one box per part, "x y z width length height" in millimetres. </summary>
    public class C3dGmodel
    {
        internal List<double[]> Parts { get; } = new List<double[]>();

        public bool setGmModel(Stream stream)
        {
            stream.Position = 0;
            Parts.Clear();
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    double[] values = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                          .Select(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN).ToArray();
                    if (values.Length != 6 || values.Any(double.IsNaN))
                        return false;
                    Parts.Add(values);
                }
            }
            return Parts.Count > 0;
        }
    }

    public class C3dGeometry
    {
        internal C3dGmodel PictureModel { get; private set; }

        public void setPictureModel(C3dGmodel pictureModel) => PictureModel = pictureModel;
    }

    /// <summary> Draws the geometry onto the host control: one outlined panel per part. </summary>
    public class QmdControl
    {
        private readonly UserControl host;

        public QmdControl(UserControl host)
        {
            this.host = host;
        }

        public C3dGeometry C3dGeometry { get; set; }

        public void DrawModel(viewMode mode, bool fitToWindow)
        {
            host.Controls.Clear();
            List<double[]> parts = C3dGeometry?.PictureModel?.Parts ?? new List<double[]>();
            if (parts.Count == 0)
                return;

            // From above: x across, y (the length) down.
            double minX = parts.Min(p => p[0]), minY = parts.Min(p => p[1]);
            double width = parts.Max(p => p[0] + p[3]) - minX, length = parts.Max(p => p[1] + p[4]) - minY;
            double scale = fitToWindow ? Math.Min((host.ClientSize.Width - 2) / width, (host.ClientSize.Height - 2) / length) : 0.1;
            foreach (double[] part in parts)
            {
                host.Controls.Add(new Panel
                {
                    BorderStyle = BorderStyle.FixedSingle,
                    BackColor = Color.Transparent,
                    Bounds = new Rectangle((int)((part[0] - minX) * scale), (int)((part[1] - minY) * scale),
                                           Math.Max(1, (int)(part[3] * scale)), Math.Max(1, (int)(part[4] * scale)))
                });
            }
        }
    }
}
