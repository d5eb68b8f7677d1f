/*
 * Places a source image on a fixed-size output canvas as a scale plus the canvas position of the
 * image's left and top edges. Fit and Fill choose a scale and then centre the image. Pan and
 * ZoomTo validate the current state and then clamp the new position so part of the image stays on
 * the canvas. TryMapOutputPixel turns a canvas pixel into normalized source coordinates.
 * LayoutGuide holds a rectangle in canvas fractions, and PlatformPreview gives one a label.
 */
using System;
using SyvoDor.Models;

namespace SyvoDor.Models;

/// <summary>
/// X and Y are canvas pixels and may be negative when the image overhangs the left or top edge.
/// </summary>
public sealed record PlatformComposition(int CanvasWidth,int CanvasHeight,int SourceWidth,int SourceHeight,double Scale,double X,double Y,uint BackgroundRgb=0x202020)
{
 public const int MaxCanvasDimension=8192;
 public const long MaxCanvasPixels=32_000_000;
 public const long MaxSourcePixels=64_000_000;
 public const double MinScale=0.001;
 public const double MaxScale=1024;
 public double RenderedWidth=>SourceWidth*Scale;
 public double RenderedHeight=>SourceHeight*Scale;
 /// <summary>
 /// The limits widen to the fit and fill scales, so extreme aspect ratios still validate: an
 /// 8000-pixel-wide source on a 1-pixel canvas fits at 0.000125, below MinScale.
 /// </summary>
 public double MinimumScale=>Math.Min(MinScale,FitScale);
 public double MaximumScale=>Math.Max(MaxScale,FillScale);
 private double FitScale=>Math.Min((double)CanvasWidth/SourceWidth,(double)CanvasHeight/SourceHeight);
 private double FillScale=>Math.Max((double)CanvasWidth/SourceWidth,(double)CanvasHeight/SourceHeight);
 /// <summary>
 /// The rendered image must overlap the canvas by some positive amount on each axis.
 /// </summary>
 public void Validate() {ValidateGeometry();if(!double.IsFinite(X)||X>=CanvasWidth||X+RenderedWidth<=0)throw new ArgumentOutOfRangeException(nameof(X),"The image must intersect the canvas horizontally.");if(!double.IsFinite(Y)||Y>=CanvasHeight||Y+RenderedHeight<=0)throw new ArgumentOutOfRangeException(nameof(Y),"The image must intersect the canvas vertically.");}
 public static PlatformComposition Fit(int canvasWidth,int canvasHeight,int sourceWidth,int sourceHeight,uint backgroundRgb=0x202020)=>new PlatformComposition(canvasWidth,canvasHeight,sourceWidth,sourceHeight,1,0,0,backgroundRgb).Fit();
 public static PlatformComposition Fill(int canvasWidth,int canvasHeight,int sourceWidth,int sourceHeight,uint backgroundRgb=0x202020)=>new PlatformComposition(canvasWidth,canvasHeight,sourceWidth,sourceHeight,1,0,0,backgroundRgb).Fill();
 public PlatformComposition Fit()
 {
  ValidateDimensionsAndBackground();
  // For example, a 1000x500 canvas and a 2000x2000 source give scale min(0.5, 0.25) = 0.25, a
  // 500x500 image, and X = 250, Y = 0.
  return (this with{Scale=FitScale}).Center();
 }
 public PlatformComposition Fill()
 {
  ValidateDimensionsAndBackground();
  // With the same sizes, scale 0.5 gives a 1000x1000 image at X = 0, Y = -250, cropping top and
  // bottom.
  return (this with{Scale=FillScale}).Center();
 }
 public PlatformComposition Center()
 {
  ValidateGeometry();
  return this with{X=(CanvasWidth-RenderedWidth)/2,Y=(CanvasHeight-RenderedHeight)/2};
 }
 public PlatformComposition Pan(double deltaX,double deltaY)
 {
  Validate();
  if(!double.IsFinite(deltaX))throw new ArgumentOutOfRangeException(nameof(deltaX));
  if(!double.IsFinite(deltaY))throw new ArgumentOutOfRangeException(nameof(deltaY));
  return ClampPlacement(X+deltaX,Y+deltaY);
 }
 public PlatformComposition ZoomTo(double newScale)
 {
  Validate();
  if(!double.IsFinite(newScale))throw new ArgumentOutOfRangeException(nameof(newScale));
  newScale=Math.Clamp(newScale,MinimumScale,MaximumScale);
  // Zoom pivots on the canvas centre, so the source point under it stays put: X = 250 on a
  // 1000-wide canvas going from 0.25 to 0.5 gives ratio 2 and X = 500 - 250*2 = 0.
  double ratio=newScale/Scale,pivotX=CanvasWidth/2d,pivotY=CanvasHeight/2d;
  return (this with{Scale=newScale}).ClampPlacement(pivotX-(pivotX-X)*ratio,pivotY-(pivotY-Y)*ratio);
 }
 public bool TryMapOutputPixel(int x,int y,out double u,out double v)
 {
  u=v=0;
  if(x<0||y<0||x>=CanvasWidth||y>=CanvasHeight)return false;
  // Adding 0.5 samples the pixel centre, so u and v fall in [0, 1) only inside the image.
  u=(x+0.5-X)/RenderedWidth;
  v=(y+0.5-Y)/RenderedHeight;
  return u>=0&&u<1&&v>=0&&v<1;
 }
 internal static void ValidateCanvasDimensions(int width,int height)
 {
  if(width<=0||width>MaxCanvasDimension)throw new ArgumentOutOfRangeException(nameof(width));
  if(height<=0||height>MaxCanvasDimension)throw new ArgumentOutOfRangeException(nameof(height));
  if((long)width*height>MaxCanvasPixels)throw new ArgumentOutOfRangeException(nameof(width),"The output canvas cannot exceed 32 megapixels.");
 }
 private void ValidateDimensionsAndBackground()
 {
  ValidateCanvasDimensions(CanvasWidth,CanvasHeight);
  if(SourceWidth<=0)throw new ArgumentOutOfRangeException(nameof(SourceWidth));
  // The product is taken as long because each source side is otherwise unbounded and an int
  // product could overflow.
  if(SourceHeight<=0||(long)SourceWidth*SourceHeight>MaxSourcePixels)
   throw new ArgumentOutOfRangeException(nameof(SourceHeight),"The source cannot exceed 64 megapixels.");
  // Only the low 24 bits are allowed, one byte per colour channel.
  if(BackgroundRgb>0xFFFFFF)throw new ArgumentOutOfRangeException(nameof(BackgroundRgb));
 }
 private void ValidateGeometry()
 {
  ValidateDimensionsAndBackground();
  if(!double.IsFinite(Scale)||Scale<MinimumScale||Scale>MaximumScale)throw new ArgumentOutOfRangeException(nameof(Scale));
 }
 private PlatformComposition ClampPlacement(double x,double y)
 {
  // Keeps at least one pixel, or half the rendered size if that is smaller, inside the canvas on
  // each axis, which keeps Validate's intersection test true after Pan and ZoomTo.
  double minimumVisibleWidth=Math.Min(1,RenderedWidth/2),minimumVisibleHeight=Math.Min(1,RenderedHeight/2);
  return this with
  {
   X=Math.Clamp(x,minimumVisibleWidth-RenderedWidth,CanvasWidth-minimumVisibleWidth),
   Y=Math.Clamp(y,minimumVisibleHeight-RenderedHeight,CanvasHeight-minimumVisibleHeight)
  };
 }
}

public readonly record struct LayoutGuide(double X,double Y,double Width,double Height)
{
 /// <summary>
 /// Every bound is a fraction of the canvas, and zero-size guides are rejected.
 /// </summary>
 public bool IsValid=>double.IsFinite(X)&&double.IsFinite(Y)&&double.IsFinite(Width)&&double.IsFinite(Height)&&X>=0&&Y>=0&&Width>0&&Height>0&&X<=1&&Y<=1&&X+Width<=1&&Y+Height<=1;
 public void Validate(){if(!IsValid)throw new ArgumentOutOfRangeException(nameof(LayoutGuide),"Guide bounds must lie inside the normalized canvas.");}
}

public sealed record PlatformPreview(string Label,LayoutGuide Bounds,bool IsApproximate=true);
