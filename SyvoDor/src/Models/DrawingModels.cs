/*
 * Records an annotated photo drawing as plain data: a canvas size plus marks, each with a tool,
 * points, a style and optional text. DrawingMark derives its bounding box from its points, using
 * DrawingPaths for arrows, and Move and Resize return new marks built from that box, leaving the
 * original unchanged. PhotoDrawing.Validate checks the whole drawing against size, count and range
 * limits and throws ArgumentException on the first failure.
 */
using System.Text.Json.Serialization;

namespace SyvoDor.Models;

public sealed record DrawingStyle(uint Color = 0xFF16A6E8, double Weight = 5, double Opacity = 1,
	bool Fill = false, double FontSize = 32, double HeadScale = 1,
	bool DoubleHeaded = false, DrawingArrowMode ArrowMode = DrawingArrowMode.Straight,
	double Curvature = .35, double Smoothing = 0, double BorderWidth = 0,
	uint BorderColor = 0xFF172A3A, DrawingStrokePattern Pattern = DrawingStrokePattern.Solid,
	uint? FillColor = null, double FillOpacity = .18);

public sealed record DrawingMark(Guid Id, DrawingTool Tool, DrawingPoint[] Points,
	DrawingStyle Style, string Text = "")
{
	[JsonIgnore] public DrawingBounds Bounds
	{
		get
		{
			if (Points == null || Points.Length == 0) return default;
			// Arrows measure their DrawingPaths centerline, so a curved arrow's box covers the
			// curve itself and not just its raw points.
			DrawingPoint[] geometry = Tool == DrawingTool.Arrow
				? DrawingPaths.Centerline(this)
				: Points;
			if (geometry.Length == 0) return default;
			double minX = geometry.Min(p => p.X), minY = geometry.Min(p => p.Y);
			// Text boxes run from the smallest coordinates to the last point, each side at least 1
			// wide, so a text mark never has zero size.
			if (Tool == DrawingTool.Text)
			{
				DrawingPoint last = Points[^1];
				return new(minX, minY,
					Math.Max(1, last.X - minX),
					Math.Max(1, last.Y - minY));
			}
			double maxX = geometry.Max(p => p.X), maxY = geometry.Max(p => p.Y);
			if (Tool == DrawingTool.Arrow)
			{
				// Both arrowheads are checked even when only one is drawn; a null head is skipped,
				// so its wing points widen the box only when it exists.
				foreach (DrawingArrowHead? maybe in new DrawingArrowHead?[]{
					DrawingPaths.ArrowHead(this, false),
					DrawingPaths.ArrowHead(this, true)})
				{
					if (maybe is not { } head) continue;
					minX = Math.Min(minX, Math.Min(head.Left.X, head.Right.X));
					minY = Math.Min(minY, Math.Min(head.Left.Y, head.Right.Y));
					maxX = Math.Max(maxX, Math.Max(head.Left.X, head.Right.X));
					maxY = Math.Max(maxY, Math.Max(head.Left.Y, head.Right.Y));
				}
			}
			return new(minX, minY, maxX - minX, maxY - minY);
		}
	}
	public DrawingMark Move(double dx, double dy, int width, int height)
	{
		if (!double.IsFinite(dx) || !double.IsFinite(dy) || width <= 0 || height <= 0) return this;
		DrawingBounds b = Bounds;
		// The shift is clamped so the box stays on the canvas: with b.X 10, b.Width 50 and width
		// 100, dx is limited to -10..40. If the box is wider than the canvas, the upper limit
		// becomes -b.X, so the mark snaps to the left edge.
		dx = Math.Clamp(dx, -b.X, Math.Max(-b.X, width - b.X - b.Width));
		dy = Math.Clamp(dy, -b.Y, Math.Max(-b.Y, height - b.Y - b.Height));
		return this with { Points = Points.Select(p => DrawingGeometry.Clamp(new(p.X + dx, p.Y + dy), width, height)).ToArray() };
	}
	public DrawingMark Resize(DrawingBounds target)
	{
		// The sums are checked too, because two finite values can overflow to infinity when added.
		if (!double.IsFinite(target.X) || !double.IsFinite(target.Y) ||
			!double.IsFinite(target.Width) || !double.IsFinite(target.Height) ||
			!double.IsFinite(target.X + target.Width) || !double.IsFinite(target.Y + target.Height) ||
			target.X < 0 || target.Y < 0 || target.Width < 0 || target.Height < 0)
			return this;
		DrawingBounds b = Bounds;
		// Each point keeps its relative place in the box: with b.X 10, b.Width 20, target X 0 and
		// width 40, x 20 maps to 20. Math.Max(1, ...) avoids dividing by zero for flat boxes.
		return this with { Points = Points.Select(p => new DrawingPoint(
			target.X + (p.X - b.X) / Math.Max(1, b.Width) * target.Width,
			target.Y + (p.Y - b.Y) / Math.Max(1, b.Height) * target.Height)).ToArray() };
	}
}

public sealed record PhotoDrawing(int Width, int Height, DrawingMark[] Marks)
{
	public void Validate()
	{
		// The product is taken as long so large dimensions cannot overflow int before the pixel
		// limit is compared.
		if (Width <= 0 || Height <= 0 || (long)Width * Height > PlatformComposition.MaxSourcePixels || Marks == null ||
			Marks.Length > 256 || Marks.Any(mark => mark == null || mark.Points == null ||
			mark.Style == null || mark.Text == null) || Marks.Sum(mark => mark.Points.Length) > 100_000)
			throw new ArgumentException("The drawing exceeds the safe image or annotation limit.");
		foreach (DrawingMark mark in Marks)
		{
			// A Tool of 0 is rejected on its own. Every point must lie within 0..Width and
			// 0..Height.
			bool invalid = mark.Id == Guid.Empty || mark.Tool == 0 || !Enum.IsDefined(mark.Tool) ||
				mark.Points.Length is < 2 or > 4096 || mark.Text.Length > 300 ||
				!double.IsFinite(mark.Style.Weight) || mark.Style.Weight is < 1 or > 128 ||
				!double.IsFinite(mark.Style.Opacity) || mark.Style.Opacity is <= 0 or > 1 ||
				!double.IsFinite(mark.Style.FontSize) || mark.Style.FontSize is < 8 or > 256 ||
				!double.IsFinite(mark.Style.HeadScale) || mark.Style.HeadScale is < .25 or > 4 ||
				!Enum.IsDefined(mark.Style.ArrowMode) || !Enum.IsDefined(mark.Style.Pattern) ||
				!double.IsFinite(mark.Style.Curvature) || mark.Style.Curvature is < -1 or > 1 ||
				!double.IsFinite(mark.Style.Smoothing) || mark.Style.Smoothing is < 0 or > 1 ||
				!double.IsFinite(mark.Style.BorderWidth) || mark.Style.BorderWidth is < 0 or > 64 ||
				!double.IsFinite(mark.Style.FillOpacity) || mark.Style.FillOpacity is < 0 or > 1 ||
			mark.Points.Any(p => !double.IsFinite(p.X) || !double.IsFinite(p.Y) || p.X < 0 || p.Y < 0 || p.X > Width || p.Y > Height);
			if (invalid) throw new ArgumentException("The drawing contains an invalid annotation.");
		}
		// Duplicate Ids are checked last, once every mark is known to be well formed.
		if (Marks.Select(mark => mark.Id).Distinct().Count() != Marks.Length)
			throw new ArgumentException("Annotation identities must be unique.");
	}
}
