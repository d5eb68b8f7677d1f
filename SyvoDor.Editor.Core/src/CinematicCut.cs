/*
 * Checks music-cue bindings against clip positions in a timeline snapshot and reports, per
 * binding, where the bound clip point lands compared with the cue frame plus its offset. Validate
 * walks every binding, rejects malformed ones with EditorException and throws when a Hard binding
 * is not exactly aligned. Validate and the public Evaluate both use the private per-binding
 * Evaluate. ValidateImport separately checks that import provenance has complete, unique source
 * and occurrence mappings, using Hash to test SHA-256 hex strings.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SyvoDor.Editor.Core;

/// <summary>
/// ActualFrame and DeltaFrames are null when the cue or clip is gone or the action frame is cut
/// out; ActualFrame is also null when the anchor lands between whole frames.
/// </summary>
public sealed record CueBindingStatus(CueBinding Binding,long CueFrame,long?ActualFrame,decimal?DeltaFrames,bool Satisfied,string Message);

public static class CueConstraints {
 public static CueBindingStatus[] Evaluate(ProjectSnapshot project)=>project.CueBindings.Select(binding=>Evaluate(project,binding)).ToArray();
 internal static void Validate(ProjectSnapshot project){
  if(project.CueBindings==null)throw new EditorException("INVALID_CUE_BINDING","The cue bindings collection is missing.");
  var ids=new HashSet<Guid>();
  foreach(var binding in project.CueBindings){
   if(binding==null||binding.Id==Guid.Empty||!ids.Add(binding.Id)||!Enum.IsDefined(typeof(CueAnchor),binding.Anchor)||!Enum.IsDefined(typeof(CueStrength),binding.Strength)||binding.Reason==null||binding.Reason.Length>4000||binding.OffsetFrames<-1_000_000_000||binding.OffsetFrames>1_000_000_000)throw new EditorException("INVALID_CUE_BINDING","A cue binding needs a unique identity, anchor, strength and valid offset.");
   var cue=project.Cues.SingleOrDefault(c=>c.Id==binding.CueId)??throw new EditorException("CUE_MISSING","Choose an existing music cue for this binding.");
   // A clip found only in RemovedMoments passes this lookup, but the private Evaluate searches
   // live clips only, so a Hard binding to a removed clip fails as unsatisfied.
   var clip=project.Clips.FirstOrDefault(c=>c.Id==binding.ClipId)??project.RemovedMoments.FirstOrDefault(r=>r.Clip.Id==binding.ClipId)?.Clip??throw new EditorException("CUE_CLIP_MISSING","Choose a registered clip occurrence for this binding.");
   var source=project.Sources.Single(s=>s.Id==clip.SourceId);
   if(binding.Anchor==CueAnchor.SourceAction&&(source.Kind==SourceKind.Image||source.Kind==SourceKind.Title||binding.SourceFrame==null||binding.SourceFrame<0||binding.SourceFrame>=source.DurationFrames)||
    (binding.Anchor!=CueAnchor.SourceAction&&binding.SourceFrame!=null))throw new EditorException("INVALID_CUE_BINDING","A source-action anchor needs an actual video/audio frame; other anchors do not use a source frame.");
   // Decimal arithmetic keeps this range check from overflowing before the checked addition in
   // Evaluate runs.
   if((decimal)cue.Frame+binding.OffsetFrames<0||(decimal)cue.Frame+binding.OffsetFrames>1_000_000_000)throw new EditorException("INVALID_CUE_BINDING","The requested cue anchor falls outside the sequence range.");
   var status=Evaluate(project,binding);
   if(binding.Strength==CueStrength.Hard&&!status.Satisfied)throw new EditorException("CUE_BINDING_VIOLATION",status.Message);
  }
 }
 static CueBindingStatus Evaluate(ProjectSnapshot project,CueBinding binding){
  var cue=project.Cues.FirstOrDefault(c=>c.Id==binding.CueId);var clip=project.Clips.FirstOrDefault(c=>c.Id==binding.ClipId);
  if(cue==null||clip==null)return new(binding,cue?.Frame??0,null,null,false,"The bound cue or clip is no longer on the timeline. Remove or rebind the rule explicitly.");
  long target=checked(cue.Frame+binding.OffsetFrames);decimal actualUnits,toFrame;
  switch(binding.Anchor){case CueAnchor.ClipStart:actualUnits=clip.TimelineStartFrame;toFrame=1;break;case CueAnchor.ClipEnd:actualUnits=clip.TimelineEndFrame;toFrame=1;break;default:
   var source=binding.SourceFrame;if(source==null||source<clip.SourceInFrame||source>=clip.SourceOutFrameExclusive)return new(binding,cue.Frame,null,null,false,$"The action frame for ‘{cue.Label}’ would be cut out. Preserve it or change the binding explicitly.");
   // Positions are scaled by the source span, so retimed clips need no division: with a span of
   // 50, a timeline duration of 100, a start of 200 and the action 10 frames past the in point,
   // actualUnits is 200*50+10*100=11000, which is frame 220.
   toFrame=clip.SourceOutFrameExclusive-clip.SourceInFrame;actualUnits=clip.TimelineStartFrame*toFrame+(decimal)(source.Value-clip.SourceInFrame)*clip.TimelineDurationFrames;break;}
  // Satisfied requires an exact zero numerator, and delta is the fractional distance in frames: a
  // target of 219 in the example above gives (11000-10950)/50 = 1.
  var numerator=actualUnits-target*toFrame;var delta=numerator/toFrame;
  return new(binding,cue.Frame,actualUnits%toFrame==0?(long)(actualUnits/toFrame):null,delta,numerator==0,numerator==0?$"Aligned to ‘{cue.Label}’ at frame {target}.":$"‘{cue.Label}’ must stay at frame {target}; this edit moves its bound {binding.Anchor} by {delta:0.###} frames. Change the binding explicitly or fund the timing with safe donor trims.");
 }
 internal static void ValidateImport(ProjectSnapshot project){
  var provenance=project.ImportProvenance;if(provenance==null)return;
  // Each provenance source must match a project source by id and by case-insensitive hash, and
  // only Title sources may carry an empty hash. Source keys, occurrence keys and occurrence clip
  // ids must each be distinct.
  if(string.IsNullOrWhiteSpace(provenance.Format)||provenance.Version<1||string.IsNullOrWhiteSpace(provenance.PlanIdentity)||provenance.PlanRevision==null||provenance.LegacyMetadataJson==null||provenance.LegacyMetadataJson.Length>1_048_576||!Hash(provenance.ManifestSha256)||provenance.Sources==null||provenance.Occurrences==null||
   provenance.Sources.Any(s=>s==null||string.IsNullOrWhiteSpace(s.SourceKey)||s.LegacyReference==null||!project.Sources.Any(source=>source.Id==s.SourceId&&string.Equals(source.Sha256,s.Sha256,StringComparison.OrdinalIgnoreCase)&&(Hash(s.Sha256)||(source.Kind==SourceKind.Title&&s.Sha256==""))))||
   provenance.Sources.Select(s=>s.SourceKey).Distinct(StringComparer.Ordinal).Count()!=provenance.Sources.Length||
   provenance.Occurrences.Any(o=>o==null||string.IsNullOrWhiteSpace(o.OccurrenceKey)||o.ClipId==Guid.Empty||o.LegacyReference==null||!provenance.Sources.Any(s=>s.SourceKey==o.SourceKey))||
   provenance.Occurrences.Select(o=>o.OccurrenceKey).Distinct(StringComparer.Ordinal).Count()!=provenance.Occurrences.Length||provenance.Occurrences.Select(o=>o.ClipId).Distinct().Count()!=provenance.Occurrences.Length)throw new EditorException("INVALID_IMPORT_PROVENANCE","The import source identities or occurrence mappings are incomplete.");
 }
 /// <summary>
 /// True only for exactly 64 hexadecimal characters, in either case.
 /// </summary>
 static bool Hash(string? value)=>value is {Length:64}&&value.All(Uri.IsHexDigit);
}
/// <summary>
/// MinimumDonorFrames defaults to one when a caller omits it.
/// </summary>
public sealed record CueTrimPlanRequest(Guid ClipId,long ExtraFrames,Guid BoundaryBindingId,Guid[] DonorClipIds,long MinimumDonorFrames=1);
