/*
 * Paints an image toolbar button: one of several enabled bitmaps, chosen by SelectedIndex, or a
 * disabled bitmap is drawn into a back buffer with background and frame, then copied to the target
 * graphics.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VFBPlus2.Controls {
    internal class ToolbarButton:ToolbarControl {
      internal Bitmap[] EnabledImages {
        get{ return enabledImages; }
        set{ enabledImages = value; }
      }

      private Bitmap disabledImage;
      private Bitmap[] enabledImages;

      private Bitmap DisplayBitmap { get {
        return enabled && SelectedIndex > -1 ? enabledImages[SelectedIndex] : disabledImage; } }

      public ToolbarButton(ToolbarBase parent, int w, int h, ToolbarAlignment alignment, bool flyoff, bool checkButton, string[] tooltips,
        Bitmap disabledImage, params Bitmap[] enabledImages):base(parent, w, h, alignment, flyoff, checkButton, tooltips) {
        this.disabledImage = disabledImage;
        this.enabledImages = enabledImages;
      }

      internal override int SelectedIndex { get { return base.SelectedIndex; }
        set {
          // Skipping equal values avoids a needless repaint.
          if (base.SelectedIndex == value)
            return;
          // Out-of-range values collapse to -1; with two images, setting 3 stores -1, so
          // DisplayBitmap falls back to disabledImage.
          base.SelectedIndex = value > -1 && enabledImages.Length > 0 && value < enabledImages.Length ? value : -1;
          Invalidate();
        }
      }

      internal override void OnPaint(Graphics g){
        using(Graphics graphics=Graphics.FromImage(backBuffer)){
          // Drawn as pressed when checked, or while the pointer is over the button and the parent
          // holds this control.
          bool active=isChecked || mouseOver && parent.heldControl == this;
          PaintBG(graphics, active);
          Rectangle bounds=active?checkedBounds:contentBounds;
          graphics.DrawImage(DisplayBitmap, bounds);
          PaintFrame(graphics, active);
        }
        g.DrawImageUnscaled(backBuffer, Bounds.Location);
      }
    }
}
