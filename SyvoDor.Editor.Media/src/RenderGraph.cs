/*
 * Builds the FFmpeg command line that renders one frame window of a project timeline to an
 * H.264/AAC MP4. Compile takes the clips that overlap the window, ordered by track and then by
 * start, and adds one input per distinct non-title source. When several clips share an input
 * stream, it splits that stream. Each visible clip gets a video chain that is overlaid in turn
 * onto a black base canvas, and each audible clip gets an audio chain that is mixed over silence.
 * The filter graph and any title texts are written into workDirectory, and the argument list is
 * checked against a length limit before it is returned.
 */
using System.Globalization; using System.Text; using SyvoDor.Editor.Core; namespace SyvoDor.Editor.Media; public enum ExportPreset{HighQuality,Review}
public enum InspectionKind{Frame,Video,Audio}
internal sealed record CompiledGraph(string[] Arguments,int Width,int Height,bool HasAudio);
internal static class RenderGraph{
 internal const string Version="ffmpeg-sdr-cfr-6-partial-audio-grid-tail";
 internal static string FormatDecimal(decimal value)=>value.ToString("0.################",CultureInfo.InvariantCulture);
 private static string FormatDouble(double value)=>value.ToString("0.############",CultureInfo.InvariantCulture);
 internal static CompiledGraph Compile(ProjectSnapshot project,ExportPreset preset,string target,string workDirectory,IReadOnlyDictionary<Guid,MediaProbe> probes,int threads,ProjectFrameRange window,bool ensureAudio){
  // The Review preset caps the longer side at 1280 and keeps both sides even, so 2560x1440 becomes
  // 1280x720.
  var fps=project.Settings.FrameRate.Reduced();int width=project.Settings.Width,height=project.Settings.Height;if(preset==ExportPreset.Review&&Math.Max(width,height)>1280){double scale=1280.0/Math.Max(width,height);width=Math.Max(2,(int)(width*scale/2)*2);height=Math.Max(2,(int)(height*scale/2)*2);}
  // The time base is the reciprocal of the rate, so 30000/1001 gives 1001/30000 and one PTS tick
  // equals one project frame.
  string fpsExpression=$"{fps.Numerator}/{fps.Denominator}",timeBaseExpression=$"{fps.Denominator}/{fps.Numerator}";
  string FormatSeconds(long frames)=>FormatDecimal(fps.FramesToSeconds(frames));string windowDuration=FormatSeconds(window.FrameCount);
  long ToSampleCount(long frame)=>(long)decimal.Round(fps.FramesToSeconds(frame)*project.Settings.AudioSampleRate);
  // Progress goes to stdout every 0.25 s, the first error aborts the run, and single allocations
  // are capped.
  var args=new List<string>{"-nostdin","-hide_banner","-v","error","-xerror","-max_alloc","268435456","-nostats","-progress","pipe:1","-stats_period","0.25","-filter_complex_threads",threads.ToString(CultureInfo.InvariantCulture)};
  // The track index decides stacking, because later clips are overlaid on top of earlier ones.
  var sources=project.Sources.ToDictionary(s=>s.Id);var tracks=project.Tracks.ToDictionary(t=>t.Id);var clips=project.Clips.Where(c=>c.TimelineStartFrame<window.EndFrameExclusive&&c.TimelineEndFrame>window.StartFrame).OrderBy(c=>Array.FindIndex(project.Tracks,t=>t.Id==c.TrackId)).ThenBy(c=>c.TimelineStartFrame).ToArray();var inputIndexes=new Dictionary<Guid,int>();
  // Titles are drawn by filters and take no input. Using the dictionary count as the index keeps
  // it equal to FFmpeg's input number, because each "-i" is appended in the same order.
  foreach(var source in clips.Select(c=>sources[c.SourceId]).DistinctBy(s=>s.Id)){if(source.Kind==SourceKind.Title)continue;int index=inputIndexes.Count;inputIndexes.Add(source.Id,index);args.AddRange(new[]{"-threads","1","-err_detect","explode","-protocol_whitelist","file,pipe","-format_whitelist","mov,mp4,m4a,3gp,3g2,mj2,matroska,webm,mpegts,avi,wav,mp3,flac,aac,png_pipe,jpeg_pipe,image2,bmp_pipe,webp_pipe"});
   // Still images are looped at the project rate so they supply frames for the whole clip.
   if(source.Kind==SourceKind.Image)args.AddRange(new[]{"-loop","1","-framerate",fpsExpression});args.AddRange(new[]{"-i",source.LocalPath});}
  // The black canvas lasts exactly the window length. Each overlay reads base{n} and writes
  // base{n+1}.
  var filters=new List<string>{$"color=c=black:s={width}x{height}:r={fpsExpression},trim=end_frame={window.FrameCount},settb=expr={timeBaseExpression}[base0]"};int baseIndex=0,segment=0;var audioLabels=new List<string>();
  // A solo track that is also muted does not silence the other tracks.
  bool anySolo=project.Tracks.Any(t=>t.Solo&&!t.Muted);var sourceAudioBus=project.Tracks.FirstOrDefault(t=>t.Kind==TrackKind.SourceAudio);
  // Audio from a video track passes through the first SourceAudio track as a bus, if there is one,
  // so muting or soloing that bus affects it. Music tracks play whenever the source has audio,
  // while other tracks also need the clip's audio to be enabled.
  bool ClipNeedsAudio(EditorClip clip){var track=tracks[clip.TrackId];var bus=track.Kind!=TrackKind.Video?track:sourceAudioBus??track;return !track.Muted&&!bus.Muted&&(!anySolo||track.Solo||bus.Solo)&&sources[clip.SourceId].HasAudio&&(track.Kind==TrackKind.Music||(clip.Audio??new ClipAudio(false,1,0,0)).Enabled&&track.Kind is TrackKind.Video or TrackKind.SourceAudio);}
  // This checks every project clip, not only the clips in the window, so a window with no audible
  // clip still gets a silent track when another clip is audible.
  bool includeAudio=ensureAudio||project.Clips.Any(ClipNeedsAudio);
  var videoLabels=new Dictionary<Guid,string>();var audioDuplicateLabels=new Dictionary<Guid,string>();
  foreach(var pair in inputIndexes){var visual=clips.Where(c=>c.SourceId==pair.Key&&tracks[c.TrackId].Kind==TrackKind.Video&&tracks[c.TrackId].Visible).ToArray();var audio=clips.Where(c=>c.SourceId==pair.Key&&ClipNeedsAudio(c)).ToArray();
    // An FFmpeg stream label feeds only one filter, so a source used by several clips is split
    // into one named branch per clip.
    if(visual.Length==1)videoLabels.Add(visual[0].Id,$"[{pair.Value}:v]");else if(visual.Length>1){string[] named=visual.Select((c,i)=>$"[input{pair.Value}v{i}]").ToArray();filters.Add($"[{pair.Value}:v]split={visual.Length}"+string.Join("",named));for(int i=0;i<visual.Length;i++)videoLabels.Add(visual[i].Id,named[i]);}
    if(audio.Length==1)audioDuplicateLabels.Add(audio[0].Id,$"[{pair.Value}:a]");else if(audio.Length>1){string[] named=audio.Select((c,i)=>$"[input{pair.Value}a{i}]").ToArray();filters.Add($"[{pair.Value}:a]asplit={audio.Length}"+string.Join("",named));for(int i=0;i<audio.Length;i++)audioDuplicateLabels.Add(audio[i].Id,named[i]);}}
  // The segment id names this clip's v/a labels and its title file.
  foreach(var clip in clips){var source=sources[clip.SourceId];var track=tracks[clip.TrackId];var app=clip.Appearance??new ClipAppearance(FitMode.Fit,1,0,0,0,1,0,0,0);var audio=clip.Audio??new ClipAudio(false,1,0,0);int id=segment++;
   if(track.Kind==TrackKind.Video&&track.Visible){string visual;
    if(source.Kind==SourceKind.Title)
    {
        // The title text goes through a file read with expansion=none, so its characters are not
        // parsed as filter syntax or drawtext expansions.
        string text=Path.Combine(workDirectory,$"title-{id}.txt");File.WriteAllText(text,source.TitleText??"",new UTF8Encoding(false));
        string font=OperatingSystem.IsWindows()?":fontfile='"+FilterPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts),"segoeui.ttf"))+"'":"";
        // The canvas is transparent and full frame, with the text centred. The font size is
        // height/14 but at least 12, for example 77 at 1080.
        visual=$"color=c=black@0:s={width}x{height}:r={fpsExpression},format=rgba,drawtext=textfile='{FilterPath(text)}'{font}:expansion=none:fontcolor=white:fontsize={Math.Max(12,height/14)}:x=(w-tw)/2:y=(h-th)/2";
    }
    else{
        var probe=probes[source.Id];string deinterlace=probe.Interlaced?",bwdif=mode=send_frame:parity=auto:deint=interlaced":"";
        // Converting to the project rate first makes the trim frame numbers below count in project
        // frames.
        visual=$"{videoLabels[clip.Id]}setpts=PTS-STARTPTS{deinterlace},fps=fps={fpsExpression}:round=near:start_time=0";
        // Opacity keys are evaluated in source frames (N+in). Scaling PTS by timeline length over
        // source length retimes the clip, so 100 source frames on 50 timeline frames play at
        // double speed.
        if(source.Kind!=SourceKind.Image){visual+=$",trim=start_frame={clip.SourceInFrame}:end_frame={clip.SourceOutFrameExclusive},setpts=PTS-STARTPTS";visual+=OpacityFilter(app.OpacityKeyframes,$"(N+{clip.SourceInFrame})");visual+=$",setpts=PTS*{clip.TimelineDurationFrames}/{clip.SourceOutFrameExclusive-clip.SourceInFrame},fps=fps={fpsExpression}:round=near:start_time=0";}
    }
    // Images and titles have no source range, so their opacity is applied here. Every clip is then
    // cut to its timeline duration.
    if(source.Kind is SourceKind.Image or SourceKind.Title)visual+=OpacityFilter(app.OpacityKeyframes,$"(N+{clip.SourceInFrame})");visual+=$",trim=end_frame={clip.TimelineDurationFrames},setpts=PTS-STARTPTS,settb=expr={timeBaseExpression}";
    // Scale is applied to the canvas size and rounded to even values, so 1920 at 0.5 gives 960.
    int targetWidth=Math.Max(2,(int)Math.Round(width*app.Scale/2.0)*2),targetHeight=Math.Max(2,(int)Math.Round(height*app.Scale/2.0)*2);
    // Fill covers the target and crops the overflow, while Fit shrinks the clip to fit inside it.
    visual+=app.Fit==FitMode.Fill?$",scale={targetWidth}:{targetHeight}:force_original_aspect_ratio=increase,crop={targetWidth}:{targetHeight}":$",scale={targetWidth}:{targetHeight}:force_original_aspect_ratio=decrease";visual+=",setsar=1,format=rgba";
    if(app.RotationDegrees!=0){string radians=FormatDouble(app.RotationDegrees*Math.PI/180.0);visual+=$",rotate={radians}:ow=rotw({radians}):oh=roth({radians}):c=none";}
    if(app.Opacity<1)visual+=",colorchannelmixer=aa="+FormatDouble(app.Opacity);
    // The fade-in applies only when there are no opacity keys and uses the longer of fade and
    // dissolve. The fade-out starts FadeOutFrames before the clip ends.
    long fadeIn=app.OpacityKeyframes.Length==0?Math.Max(app.FadeInFrames,app.DissolveInFrames):0;if(fadeIn>0)visual+=",fade=t=in:st=0:d="+FormatSeconds(fadeIn)+":alpha=1";if(app.FadeOutFrames>0)visual+=$",fade=t=out:st={FormatSeconds(clip.TimelineDurationFrames-app.FadeOutFrames)}:d={FormatSeconds(app.FadeOutFrames)}:alpha=1";
    // This is the part of the clip inside the window, in frames relative to the clip. A clip
    // starting at 100 and lasting 200, in a window from 150 to 250, keeps frames 50 to 150.
    long visibleStart=Math.Max(0,window.StartFrame-clip.TimelineStartFrame),visibleEnd=Math.Min(clip.TimelineDurationFrames,window.EndFrameExclusive-clip.TimelineStartFrame);
    // The added offset places the clip at its start frame within the window.
    visual+=$",trim=start_frame={visibleStart}:end_frame={visibleEnd},setpts=PTS-STARTPTS+{Math.Max(0,clip.TimelineStartFrame-window.StartFrame)}[v{id}]";filters.Add(visual);
    // Position offsets are fractions of the canvas size, added to a centred placement. The enable
    // expression limits the overlay to the clip's interval in the window.
    filters.Add($"[base{baseIndex}][v{id}]overlay=x=(W-w)/2+{FormatDouble(app.PositionX*width)}:y=(H-h)/2+{FormatDouble(app.PositionY*height)}:eof_action=pass:repeatlast=0:enable='gte(t,{FormatSeconds(Math.Max(0,clip.TimelineStartFrame-window.StartFrame))})*lt(t,{FormatSeconds(clip.TimelineEndFrame-window.StartFrame)})'[base{++baseIndex}]");}
   // atempo is applied in steps of 2 or 0.5 until the remaining factor lies between 0.5 and 2, so
   // a ratio of 5 becomes 2, 2 and then 1.25.
   if(ClipNeedsAudio(clip)){double ratio=(clip.SourceOutFrameExclusive-clip.SourceInFrame)/(double)clip.TimelineDurationFrames;string audioFilter=$"{audioDuplicateLabels[clip.Id]}asetpts=PTS-STARTPTS,atrim=start={FormatSeconds(clip.SourceInFrame)}:end={FormatSeconds(clip.SourceOutFrameExclusive)},asetpts=PTS-STARTPTS";while(ratio>2){audioFilter+=",atempo=2";ratio/=2;}while(ratio<.5){audioFilter+=",atempo=0.5";ratio/=.5;}if(Math.Abs(ratio-1)>1e-7)audioFilter+=",atempo="+FormatDouble(ratio);audioFilter+=$",aresample={project.Settings.AudioSampleRate},aformat=channel_layouts=stereo,volume={FormatDouble(audio.Gain)},atrim=duration={FormatSeconds(clip.TimelineDurationFrames)}";if(audio.FadeInFrames>0)audioFilter+=",afade=t=in:d="+FormatSeconds(audio.FadeInFrames);if(audio.FadeOutFrames>0)audioFilter+=",afade=t=out:st="+FormatSeconds(clip.TimelineDurationFrames-audio.FadeOutFrames)+":d="+FormatSeconds(audio.FadeOutFrames);
    // The window trim uses rounded sample counts of absolute positions, so adjacent clips line up
    // to the sample. adelay then pads the start with silence up to the clip's position.
    long clipStartSamples=ToSampleCount(clip.TimelineStartFrame),visibleStartSamples=ToSampleCount(window.StartFrame);audioFilter+=$",atrim=start_sample={Math.Max(0,visibleStartSamples-clipStartSamples)}:end_sample={Math.Min(ToSampleCount(clip.TimelineDurationFrames),ToSampleCount(window.EndFrameExclusive)-clipStartSamples)},asetpts=PTS-STARTPTS";long delay=Math.Max(0,clipStartSamples-visibleStartSamples);audioFilter+=$",adelay={delay}S:all=1[a{id}]";filters.Add(audioFilter);audioLabels.Add($"[a{id}]");}}
  filters.Add($"[base{baseIndex}]trim=end_frame={window.FrameCount},format=yuv420p[vout]");
  if(includeAudio){filters.Add($"anullsrc=r={project.Settings.AudioSampleRate}:cl=stereo,atrim=duration={windowDuration}[silence]");
   // With duration=first, the silence track sets the mix length. normalize=0 keeps each clip's
   // gain unscaled.
   filters.Add(audioLabels.Count==0?"[silence]anull[aout]":$"[silence]{string.Join("",audioLabels)}amix=inputs={audioLabels.Count+1}:duration=first:dropout_transition=0:normalize=0,atrim=duration={windowDuration}[aout]");}
  // The graph is passed as a script file, so its length does not count against the command line.
  string graphFile=Path.Combine(workDirectory,"composition.ffgraph");File.WriteAllText(graphFile,string.Join(';',filters),new UTF8Encoding(false));
  args.AddRange(new[]{"-filter_complex_script",graphFile,"-map","[vout]"});if(includeAudio)args.AddRange(new[]{"-map","[aout]","-c:a","aac","-b:a",preset==ExportPreset.HighQuality?"320k":"160k","-ar",project.Settings.AudioSampleRate.ToString(CultureInfo.InvariantCulture)});
  // A constant frame rate and an exact frame count make the output match the window. Metadata and
  // any rotation tag are stripped.
  args.AddRange(new[]{"-c:v","libx264","-threads",threads.ToString(CultureInfo.InvariantCulture),"-preset",preset==ExportPreset.HighQuality?"medium":"veryfast","-crf",preset==ExportPreset.HighQuality?"18":"24","-pix_fmt","yuv420p","-r",fpsExpression,"-fps_mode","cfr","-frames:v",window.FrameCount.ToString(CultureInfo.InvariantCulture),"-map_metadata","-1","-metadata:s:v:0","rotate=0","-movflags","+faststart","-f","mp4",target});
  // Each argument is estimated at its length plus 3 characters for quotes and a separator, and the
  // check runs before any process starts.
  if(args.Sum(a=>a.Length+3)>28_000)throw new MediaEngineException("PROJECT_PREPARATION_REQUIRED","This edit's source paths exceed the local engine's process argument limit. Relink sources through shorter local paths or prepare a smaller chapter; no partial output was published.",null);
  return new CompiledGraph(args.ToArray(),width,height,includeAudio);
 }
 /// <summary>
 /// Colons and quotes are escaped so the path parses inside a quoted filter option: FFmpeg reads
 /// it twice (the graph, then the filter's options), so a quote is escaped for the options and the
 /// quoted graph text is then closed around it.
 /// </summary>
 private static string FilterPath(string path)=>path.Replace('\\','/').Replace(":","\\:").Replace("'","\\'\\''");
 /// <summary>
 /// Before the first key the opacity is the first key's value, between keys it is interpolated
 /// linearly, and after the last key it holds. With keys (0,0) and (10,1), frame 5 gives 0.5, which
 /// multiplies each pixel's alpha.
 /// </summary>
 private static string OpacityFilter(OpacityKeyframe[] keys,string frame){if(keys.Length==0)return"";string expression=FormatDouble(keys[^1].Opacity);for(int i=keys.Length-2;i>=0;i--){var a=keys[i];var b=keys[i+1];string segment=$"{FormatDouble(a.Opacity)}+({FormatDouble(b.Opacity-a.Opacity)})*({frame}-{a.Frame})/{b.Frame-a.Frame}";expression=$"if(lt({frame},{b.Frame}),{segment},{expression})";}expression=$"if(lte({frame},{keys[0].Frame}),{FormatDouble(keys[0].Opacity)},{expression})";return",format=rgba,geq=r='r(X,Y)':g='g(X,Y)':b='b(X,Y)':a='alpha(X,Y)*("+expression+")':interpolation=nearest";}
}
