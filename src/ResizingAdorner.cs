using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;

namespace AirParrot2
{
    /// <summary>
    /// Adorner that puts a thumb on each corner of the selection element and, on drag, resizes it
    /// and tells the parent window where the selected area now sits.
    /// </summary>
    public class ResizingAdorner : Adorner
    {
        private ScreenSelectionAreaWindow ParentWindow;
        // Resizing adorner uses Thumbs for visual elements.  
        // The Thumbs have built-in mouse input handling.
        private Thumb TopLeft, TopRight, BottomLeft, BottomRight;

        // To store and manage the adorner's visual children.
        private VisualCollection VisualChildren;

        // Initialize the ResizingAdorner.
        public ResizingAdorner(UIElement adornedElement, ScreenSelectionAreaWindow parentWindow)
            : base(adornedElement)
        {
            // Every drag handler writes the resize mode and new bounds back to this window, so it
            // must be set before any thumb can be dragged.
            ParentWindow = parentWindow;

            // Thumbs must be added to this collection, and the collection sized and indexed
            // through the overrides below, or WPF never renders them or routes input to them.
            VisualChildren = new VisualCollection(this);

            // Call a helper method to initialize the Thumbs
            // with a customized cursors.
            BuildAdornerCorner(ref TopLeft, Cursors.SizeNWSE);
            // Diagonal cursors match each corner's drag direction: NE-SW for top-right and
            // bottom-left, NW-SE for the other two.
            BuildAdornerCorner(ref TopRight, Cursors.SizeNESW);
            BuildAdornerCorner(ref BottomLeft, Cursors.SizeNESW);
            BuildAdornerCorner(ref BottomRight, Cursors.SizeNWSE);

            // Add handlers for resizing.
            BottomLeft.DragDelta += new DragDeltaEventHandler(HandleBottomLeft);
            // Each corner needs its own handler because each one moves a different pair of edges.
            BottomRight.DragDelta += new DragDeltaEventHandler(HandleBottomRight);
            TopLeft.DragDelta += new DragDeltaEventHandler(HandleTopLeft);
            TopRight.DragDelta += new DragDeltaEventHandler(HandleTopRight);
        }

        // Resize AdornedElement using mouse events 
        // from adorner Thumbs.

        // Handler for resizing from the bottom-right.
        void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            // Skips the drag if the adorned element is not a FrameworkElement, since Width and
            // Height are then unavailable.
            if (adornedElement == null || hitThumb == null) return;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, hitThumb.DesiredSize.Width);
            // The sizes are clamped to the thumb's own size, so the area never collapses below one
            // handle. The bottom and right edges move while the origin stays at LastTop and
            // LastLeft.
            adornedElement.Height = Math.Max(args.VerticalChange + adornedElement.Height, hitThumb.DesiredSize.Height);
            // Resizing mode has to be set before the background is redrawn for the new bounds.
            ParentWindow.MouseDownFunction = ScreenSelectionAreaWindow.MouseDownFunctions.Resizing;
            ParentWindow.ResizeBorderBackground(ParentWindow.LastTop, 
                ParentWindow.LastLeft, 
                adornedElement.Height, 
                adornedElement.Width);
        }

        // Handler for resizing from the top-right.
        void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            adornedElement.Width = Math.Max(adornedElement.Width + args.HorizontalChange, hitThumb.DesiredSize.Width);
            // Dragging the top edge grows the height by the opposite of VerticalChange. The old
            // height is kept so the top can shift by exactly the change after clamping.
            double height1 = adornedElement.Height;
            // Height 100 dragged by -20 gives 120, so the top becomes LastTop - 20. Once clamped
            // at the thumb height, the top stops moving as well.
            double height2 = Math.Max(adornedElement.Height - args.VerticalChange, hitThumb.DesiredSize.Height);
            // LastTop is read before the window is told the new bounds, so the offset is applied
            // to the value from before this drag step.
            double top1 = ParentWindow.LastTop;
            adornedElement.Height = height2;
            ParentWindow.MouseDownFunction = ScreenSelectionAreaWindow.MouseDownFunctions.Resizing;
            ParentWindow.ResizeBorderBackground(
                top1 - (height2 - height1), 
                ParentWindow.LastLeft, 
                height2, 
                adornedElement.Width);
        }

        // Handler for resizing from the top-left.
        void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);
            
            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            double width1 = adornedElement.Width;
            // Dragging the left edge works like the top edge in the top-right handler. The width
            // grows by -HorizontalChange and the left moves by the clamped growth.
            double width2 = Math.Max(adornedElement.Width - args.HorizontalChange, hitThumb.DesiredSize.Width);
            double left1 = ParentWindow.LastLeft;
            adornedElement.Width = width2;

            // This handler moves both the top and the left edge. Each one shifts by the clamped
            // change in its own size, so the bottom-right corner stays fixed.
            double height1 = adornedElement.Height;
            double height2 = Math.Max(adornedElement.Height - args.VerticalChange, hitThumb.DesiredSize.Height);
            double top1 = ParentWindow.LastTop;
            adornedElement.Height = height2;
            ParentWindow.MouseDownFunction = ScreenSelectionAreaWindow.MouseDownFunctions.Resizing;
            ParentWindow.ResizeBorderBackground(
                top1 - (height2 - height1), 
                left1 - (width2 - width1), 
                height2, 
                width2);
        }

        // Handler for resizing from the bottom-left.
        void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null) return;

            // Ensure that the Width and Height are properly initialized after the resize.
            EnforceSize(adornedElement);

            // Change the size by the amount the user drags the mouse, as long as it's larger 
            // than the width or height of an adorner, respectively.
            adornedElement.Height = Math.Max(args.VerticalChange + adornedElement.Height, hitThumb.DesiredSize.Height);
            // Only the left edge moves here, so the top stays at LastTop while the left shifts by
            // the width growth.
            double width1 = adornedElement.Width;
            double width2 = Math.Max(adornedElement.Width - args.HorizontalChange, hitThumb.DesiredSize.Width);
            double left1 = ParentWindow.LastLeft;
            adornedElement.Width = width2;
            ParentWindow.MouseDownFunction = ScreenSelectionAreaWindow.MouseDownFunctions.Resizing;
            ParentWindow.ResizeBorderBackground(
                ParentWindow.LastTop,
                left1 - (width2 - width1), 
                adornedElement.Height, 
                width2);
        }

        // Arrange the Adorners.
        protected override Size ArrangeOverride(Size finalSize)
        {
            // desiredWidth and desiredHeight are the width and height of the element that's being adorned.  
            // These will be used to place the ResizingAdorner at the corners of the adorned element.  
            double desiredWidth = AdornedElement.DesiredSize.Width;
            // The adorned element's desired size gives the corner positions, so the thumbs follow
            // the last measured size of the selection.
            double desiredHeight = AdornedElement.DesiredSize.Height;
            // adornerWidth & adornerHeight are used for placement as well.
            double adornerWidth = this.DesiredSize.Width;
            double adornerHeight = this.DesiredSize.Height;

            // Each thumb rect is offset by half its size, so the handle is centred on the corner
            // and hangs half outside the element.
            TopLeft.Arrange(new Rect(-adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));
            TopRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, -adornerHeight / 2, adornerWidth, adornerHeight));
            BottomLeft.Arrange(new Rect(-adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));
            BottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2, desiredHeight - adornerHeight / 2, adornerWidth, adornerHeight));

            // Return the final size.
            return finalSize;
        }

        // Helper method to instantiate the corner Thumbs, set the Cursor property, 
        // set some appearance properties, and add the elements to the visual tree.
        void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            // Never creates a thumb twice, so a corner is added to the visual children at most
            // once.
            if (cornerThumb != null) return;

            cornerThumb = new Thumb();

            // Set some arbitrary visual characteristics.
            cornerThumb.Cursor = customizedCursor;
            // The 10 by 10 thumb size doubles as the minimum selection size, because the drag
            // handlers clamp to the thumb's DesiredSize.
            cornerThumb.Height = cornerThumb.Width = 10;
            cornerThumb.Opacity = 0.4;
            cornerThumb.Background = new SolidColorBrush(Colors.MediumBlue);

            VisualChildren.Add(cornerThumb);
        }

        // This method ensures that the Widths and Heights are initialized.  Sizing to content produces
        // Width and Height as Double.NaN.  Because this Adorner explicitly resizes, the Width and Height
        // need to be set first.  It also sets the maximum size of the adorned element to the Adorner's parent size.
        void EnforceSize(FrameworkElement adornedElement)
        {
            // NaN is tested with Equals because NaN == NaN is false. A NaN width would make every
            // arithmetic resize result NaN.
            if (adornedElement.Width.Equals(Double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(Double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;

            FrameworkElement parent = adornedElement.Parent as FrameworkElement;
            // Max size is reset on every drag, so the selection can never grow past the container
            // as it is now, even after the container changes size.
            if (parent != null)
            {
                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return VisualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Index range comes from VisualChildrenCount, which is 0 to 3 once all four corners
            // exist.
            return VisualChildren[index];
        }
    }
}
