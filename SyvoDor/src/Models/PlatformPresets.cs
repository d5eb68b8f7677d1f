/*
 * Defines a catalog of fixed canvas presets, each pairing upload dimensions, an optional byte
 * limit, a source note, and fractional layout guides for a safe area and named preview crops. The
 * presets are built once into a static list from shared guide values. Find resolves an identifier
 * against that list and falls back to its first entry. PlatformPreset.Validate checks the preset's
 * own fields and hands the canvas and guide checks to PlatformComposition and LayoutGuide.
 */
namespace SyvoDor.Models;

public sealed record PlatformPreset(
    string Id,
    string Label,
    int Width,
    int Height,
    long? MaxFileBytes,
    DateOnly VerifiedDate,
    string SourceUrl,
    string Note,
    LayoutGuide? SafeArea = null,
    IReadOnlyList<PlatformPreview>? Previews = null)
{
    /// <summary>
    /// Validate throws on the first rule that fails, in this order: identifier, label, canvas size,
    /// byte limit, safe area, then each preview. A null MaxFileBytes, SafeArea or Previews is
    /// allowed; only a byte limit that is present and not positive fails.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(Id)) throw new ArgumentException("A preset needs an identifier.", nameof(Id));
        if (string.IsNullOrWhiteSpace(Label)) throw new ArgumentException("A preset needs a label.", nameof(Label));
        PlatformComposition.ValidateCanvasDimensions(Width, Height);
        if (MaxFileBytes is <= 0) throw new ArgumentOutOfRangeException(nameof(MaxFileBytes));
        SafeArea?.Validate();
        if (Previews is not null)
            foreach (var preview in Previews)
            {
                // A null entry inside Previews is rejected with the same message as a blank label,
                // before its bounds are checked.
                if (preview is null || string.IsNullOrWhiteSpace(preview.Label))
                    throw new ArgumentException("Each preview needs a label.", nameof(Previews));
                preview.Bounds.Validate();
            }
    }
}

public static class PlatformPresets
{
    /// <summary>
    /// These fields must stay above All, because static initializers run in textual order; if they
    /// were moved below it, the presets would be built from default values.
    /// </summary>
    private static readonly DateOnly Checked = new(2026, 10, 16);
    private static readonly LayoutGuide Whole = new(0, 0, 1, 1);
    /// <summary>
    /// Example: width 1235/2048 ≈ 0.603 gives a left offset ≈ 0.199, and height 169/576 ≈ 0.293
    /// gives a top offset ≈ 0.353.
    /// </summary>
    private static readonly LayoutGuide YouTubeSafe = Centered(1235.0 / 2048.0, 169.0 / 576.0);
    private static readonly LayoutGuide FacebookMobile = Centered(560.0 / 851.0, 1);
    /// <summary>
    /// The Facebook and custom presets pass default instead of Checked for VerifiedDate and null
    /// for MaxFileBytes, and Validate accepts both.
    /// </summary>
    public static IReadOnlyList<PlatformPreset> All { get; } = new[]
    {
        new PlatformPreset("youtube-banner", "YouTube · Channel banner", 2560, 1440, 6_000_000,
            Checked, "https://support.google.com/youtube/answer/10456525?hl=en",
            "Keep names and logos inside the safe area. Desktop framing is approximate; TV uses the full image. Export includes the full canvas.",
            YouTubeSafe, new[]
            {
                new PlatformPreview("Phone / safe area", YouTubeSafe),
                new PlatformPreview("Desktop (approx.)", Centered(1, 169.0 / 576.0), true),
                new PlatformPreview("TV / full image", Whole)
            }),
        new PlatformPreset("youtube-artist-banner", "YouTube · Official Artist banner", 2560, 1440, 6_000_000,
            Checked, "https://support.google.com/youtube/answer/10456525?hl=en",
            "Official Artist Channels use this banner on desktop and mobile. TV and YouTube Music artwork are uploaded separately.",
            YouTubeSafe, new[]
            {
                new PlatformPreview("Phone / safe area", YouTubeSafe),
                new PlatformPreview("Desktop (approx.)", Centered(1, 169.0 / 576.0), true),
                new PlatformPreview("Full upload", Whole)
            }),
        new PlatformPreset("linkedin-profile", "LinkedIn · Personal profile", 1584, 396, 7_999_999,
            Checked, "https://www.linkedin.com/help/linkedin/answer/a566232?lang=en",
            "Suggested margins, not an official safe area. Responsive crops and profile-photo overlap vary; check LinkedIn's upload preview.",
            new LayoutGuide(0.08, 0.1, 0.84, 0.7), new[]
            {
                new PlatformPreview("Full cover", Whole),
                new PlatformPreview("Narrow check (approx.)", new LayoutGuide(0.1, 0, 0.8, 1), true),
                new PlatformPreview("Suggested center", new LayoutGuide(0.08, 0.1, 0.84, 0.7), true)
            }),
        new PlatformPreset("linkedin-page", "LinkedIn · Page cover", 1512, 256, 3_000_000,
            Checked, "https://www.linkedin.com/help/linkedin/answer/a563309?lang=en",
            "LinkedIn recommends central placement, away from edges and the lower-right corner. Guides and responsive previews are approximate.",
            new LayoutGuide(0.1, 0.12, 0.8, 0.7), new[]
            {
                new PlatformPreview("Full cover", Whole),
                new PlatformPreview("Narrow check (approx.)", new LayoutGuide(0.1, 0, 0.8, 1), true),
                new PlatformPreview("Suggested center", new LayoutGuide(0.1, 0.12, 0.8, 0.7), true)
            }),
        new PlatformPreset("facebook-cover", "Facebook · Cover (reference)", 851, 315, null, default,
            "https://www.facebook.com/help/125379114252045",
            "851 × 315 reference canvas. Current Facebook requirements could not be verified. The centered mobile view is illustrative; confirm framing during upload.",
            FacebookMobile,
            new[]
            {
                new PlatformPreview("Full cover", Whole),
                new PlatformPreview("Mobile check (approx.)", FacebookMobile, true)
            }),
        new PlatformPreset("x-header", "X.com · Profile header", 1500, 500, null,
            Checked, "https://help.x.com/en/managing-your-account/common-issues-when-uploading-profile-photo",
            "X notes that 60 px at the top and bottom may be cropped. Keep key content central and allow for profile-photo overlap.",
            new LayoutGuide(0, 0.12, 1, 0.76), new[]
            {
                new PlatformPreview("Full header", Whole),
                new PlatformPreview("60 px crop check", new LayoutGuide(0, 0.12, 1, 0.76)),
                new PlatformPreview("Narrow check (approx.)", new LayoutGuide(0.1, 0.12, 0.8, 0.76), true)
            }),
        new PlatformPreset("custom", "Custom · Canvas and guides", 2560, 1440, null, default,
            "", "Set your upload dimensions and safe margins. These guides describe your layout, not a platform guarantee.",
            new LayoutGuide(0.1, 0.1, 0.8, 0.8),
            new[] { new PlatformPreview("Full canvas", Whole) })
    };
    /// <summary>
    /// Centers a guide of the given fractional size by setting each offset to half of the leftover
    /// space, so width 1 gives offset 0 and width 0.8 gives offset 0.1.
    /// </summary>
    private static LayoutGuide Centered(double width, double height)
        => new((1 - width) / 2, (1 - height) / 2, width, height);
    /// <summary>
    /// Matches with ordinal, case-sensitive string equality. An unknown or null id returns All[0]
    /// rather than null, so a caller cannot tell a miss from a hit on the first preset.
    /// </summary>
    public static PlatformPreset Find(string id)
        => All.FirstOrDefault(p => p.Id == id) ?? All[0];
}
