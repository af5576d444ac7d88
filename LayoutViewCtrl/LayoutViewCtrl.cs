/*
 * Draws an electrode layout scaled to fit the control, optionally over a photo. SetLayout stores
 * the layout and calls CalculateElecPosAndSize, which works out pixel centres, the electrode size
 * and the layout bounds; OnPaint then draws from these. SetStimSelection and SetColor supply the
 * per-electrode group states and the colours that OnPaint reads. SetImage uses the layout and its
 * bounds, so it must follow SetLayout. SelStates is read by the same index as CurrentLayout, so it
 * needs at least as many entries before electrodes with recording or stimulation are painted.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using HippoDataNetDll;
using LTPPropNetDll;

namespace LayoutViewCtrl
{

    public partial class LayoutView : UserControl
    {
        public enum EnDrawStyle { Rectangle, Circle };

        LayoutNet[] CurrentLayout;
        CPropChannelsNet.enSelStates[] SelStates;

        EnDrawStyle DrawStyle;

        /// <summary>
        /// Pixel centres, in the same order as CurrentLayout; rebuilt on every SetLayout.
        /// </summary>
        List<PointF> ElecPos;

        // for Optical Image
        double XMinLayout;
        /// <summary>
        /// Layout-unit bounds: the outermost coordinates plus half an electrode size, set by
        /// CalculateElecPosAndSize.
        /// </summary>
        double XMaxLayout;
        double YMinLayout;
        double YMaxLayout;
        double HalfElecSize;
        /// <summary>
        /// Pixel rectangle in BkImage that covers the same area as the layout bounds, set by
        /// SetImage.
        /// </summary>
        double XMinImage;
        double XMaxImage;
        double YMinImage;
        double YMaxImage;
        double XImageSize;
        double YImageSize;

        Color SelColor1;
        Color SelColor2;
        Color BkgColor;

        private Bitmap BkImage;

        public LayoutView()
        {
            InitializeComponent();

            DrawStyle = EnDrawStyle.Rectangle;

            this.BackColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if(BkImage != null){
                // Only the part of the photo matching the layout bounds is stretched over the
                // area the electrodes are drawn in, so the photo lines up with them.
                Rectangle srcRect = new Rectangle((int)XMinImage, (int)YMinImage,(int)(XMaxImage - XMinImage),(int)(YMaxImage - YMinImage));
                e.Graphics.DrawImage(BkImage, new Rectangle(0, 0, (int)XImageSize, (int)YImageSize), srcRect, GraphicsUnit.Pixel);
            }

            using (Pen framePen = new Pen(Color.AliceBlue))
                e.Graphics.DrawRectangle(framePen, 0, 0, Width - 1, Height - 1);

            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            if (CurrentLayout != null)
            {
                Font font = new Font("narrow", 6);

                for (int n = 0; n < ElecPos.Count; n++)
                {
                    double x = ElecPos[n].X;
                    double y = ElecPos[n].Y;

                    // The side is twice the truncated half size, so with HalfElecSize 10.6 the
                    // square is 20 pixels wide.
                    Rectangle rec = new Rectangle(
                            (int)Math.Round(x - HalfElecSize),
                            (int)Math.Round(y - HalfElecSize),
                            2 * (int)HalfElecSize,
                            2 * (int)HalfElecSize
                        );
                    // An electrode with neither recording nor stimulation gets no name. It is
                    // filled with the background colour only when there is no photo, so the photo
                    // stays visible.
                    if (CurrentLayout[n].Rec == 0 && CurrentLayout[n].Stim == 0)
                    {
                        if (BkImage == null)
                            using (SolidBrush bkgBrush = new SolidBrush(BkgColor))
                                e.Graphics.FillRectangle(bkgBrush, rec);
                    }
                    else
                    {
                        // electrode name
                        StringFormat stringFormat = new StringFormat();
                        stringFormat.Alignment = StringAlignment.Center;
                        stringFormat.LineAlignment = StringAlignment.Center;

                        e.Graphics.DrawString(CurrentLayout[n].Name, font, System.Drawing.Brushes.Black, rec, stringFormat);
                        stringFormat.Dispose();

                        // An 8 by 8 square in the top-left corner marks the stimulation group.
                        if (SelStates[n] == CPropChannelsNet.enSelStates.SSSelectedLeft)
                        {
                            using (SolidBrush selBrush = new SolidBrush(SelColor1))
                                e.Graphics.FillRectangle(selBrush, rec.Left, rec.Top, 8, 8);
                        }
                        else if (SelStates[n] == CPropChannelsNet.enSelStates.SSSelectedRight)
                        {
                            using (SolidBrush selBrush = new SolidBrush(SelColor2))
                                e.Graphics.FillRectangle(selBrush, rec.Left, rec.Top, 8, 8);
                        }
                    }

                    switch (DrawStyle)
                    {
                        case EnDrawStyle.Rectangle:
                            e.Graphics.DrawRectangle(System.Drawing.Pens.Black, rec);
                            break;
                        case EnDrawStyle.Circle:
                            e.Graphics.DrawEllipse(System.Drawing.Pens.Black, rec);
                            break;
                    }
                }
                font.Dispose();
            }

            //	Call base class member
            base.OnPaint(e);
        }

        public void SetLayout(LayoutNet[] layout)
        {
            Trace.WriteLine(string.Format("Set layout with {0} electrodes",layout.Length));
            CurrentLayout = layout;

            CalculateElecPosAndSize();

            this.Invalidate();
        }

        /// <summary>
        /// This does not repaint; the new states show at the next paint.
        /// </summary>
        public void SetStimSelection(CPropChannelsNet.enSelStates[] selStates)
        {
            SelStates = selStates;
        }

        public void SetColor(Color bkColor, Color selColor1, Color selColor2)
        {
            BkgColor = bkColor;
            this.BackColor = Color.White;
            SelColor1 = selColor1;
            SelColor2 = selColor2;
        }

        public void SetImage(String ImageName, int IDEl1, int IDEl2, int posEl1X, int posEl1Y, int posEL2X, int posEl2Y)
        {
            if (BkImage != null)
                BkImage.Dispose();
            BkImage = new Bitmap(ImageName);

            // dx and dy are the layout distance between the two reference electrodes, and n and m
            // are their pixel distance in the photo. So n/dx is image pixels per layout unit. The
            // two electrodes must differ in both x and y, or the division by zero gives infinite
            // or NaN bounds.
            int dx = CurrentLayout[IDEl1].x - CurrentLayout[IDEl2].x;
            int dy = CurrentLayout[IDEl1].y - CurrentLayout[IDEl2].y;
            int n = posEl1X - posEL2X;
            int m = posEl1Y - posEl2Y;

            // For example, electrode 1 at layout x 0 and pixel 100, electrode 2 at x 10 and pixel
            // 300, and XMinLayout -5: 100 + (-5)(-200)/(-10) = 0.
            XMinImage = posEl1X + (XMinLayout - CurrentLayout[IDEl1].x) * n / dx;
            XMaxImage = posEL2X + (XMaxLayout - CurrentLayout[IDEl2].x) * n / dx;
            YMinImage = posEl1Y + (YMinLayout - CurrentLayout[IDEl1].y) * m / dy;
            YMaxImage = posEl2Y + (YMaxLayout - CurrentLayout[IDEl2].y) * m / dy;

            this.Invalidate();
        }

        public void RemoveImage()
        {
            // The photo disappears at the next repaint.
            if (BkImage != null)
                BkImage.Dispose();
            BkImage = null;
        }

        private void CalculateElecPosAndSize()
        {
            List<int> posX = new List<int>();
            List<int> posY = new List<int>();

            // Collects the distinct column and row coordinates.
            foreach (LayoutNet l in CurrentLayout)
            {
                if (!posX.Contains(l.x))
                    posX.Add(l.x);
                if (!posY.Contains(l.y))
                    posY.Add(l.y);
            }

            posX.Sort();
            posY.Sort();

            List<int> diffX = new List<int>();

            // Gaps between neighbouring columns. After sorting, diffX[0] is the smallest. A single
            // column leaves the list empty, and only the row gaps then count in rectangle mode.
            for (int n = 1; n < posX.Count; n++)
                diffX.Add(posX[n] - posX[n - 1]);

            diffX.Sort();

            List<int> diffY = new List<int>();

            for (int n = 1; n < posY.Count; n++)
                diffY.Add(posY[n] - posY[n - 1]);

            diffY.Sort();

            double minDif = double.MaxValue;

            // Smallest distance between any two electrodes. Two electrodes at the same position
            // make it 0.
            for (int i = 0; i < CurrentLayout.Length; i++)
            {
                for (int j = 0; j < CurrentLayout.Length; j++)
                {
                    if (i != j)
                    {
                        double dif = Math.Sqrt((CurrentLayout[i].x - CurrentLayout[j].x) * (CurrentLayout[i].x - CurrentLayout[j].x) +
                            (CurrentLayout[i].y - CurrentLayout[j].y) * (CurrentLayout[i].y - CurrentLayout[j].y));

                        if (dif < minDif)
                            minDif = dif;
                    }
                }
            }

            switch (DrawStyle)
            {
                case EnDrawStyle.Rectangle:
                    // A square uses the larger of the smallest column or row gap and the nearest
                    // distance divided by √2. On a grid spaced 10 apart: max(10, 7.07) = 10. A
                    // circle keeps the nearest distance as its diameter.
                    minDif = Math.Max(Math.Min(diffX.Count > 0 ? diffX[0] : int.MaxValue, diffY.Count > 0 ? diffY[0] : int.MaxValue), minDif / Math.Sqrt(2.0));
                    break;
                case EnDrawStyle.Circle:
                    break;
            }

            // The span plus one electrode size must fit. For example, width 299, x from 0 to 70
            // and minDif 10 give 299/80 ≈ 3.74. Taking the smaller scale keeps the aspect ratio.
            double Xs = (double)this.Width / (posX[posX.Count - 1] - posX[0] + minDif);
            double Ys = (double)this.Height / (posY[posY.Count - 1] - posY[0] + minDif);
            double S = Math.Min(Xs, Ys);

            ElecPos = new List<PointF>();

            for (int i = 0; i < CurrentLayout.Length; i++)
            {
                // The half-electrode offset places the outer electrodes' edges on the panel edge.
                double x = S * (CurrentLayout[i].x - posX[0] + minDif / 2);
                double y = S * (CurrentLayout[i].y - posY[0] + minDif / 2);

                PointF elecPt = new PointF((float)x, (float)y);
                ElecPos.Add(elecPt);
            }

            HalfElecSize = S * minDif / 2;

            XMinLayout = posX[0] - minDif / 2;
            XMaxLayout = posX[posX.Count - 1] + minDif / 2;
            YMinLayout = posY[0] - minDif / 2;
            YMaxLayout = posY[posY.Count - 1] + minDif / 2;

            XImageSize = S * (XMaxLayout - XMinLayout);
            YImageSize = S * (YMaxLayout - YMinLayout);
        }
    }
}
