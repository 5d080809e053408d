/*
 * Checks TimerCore's tick accounting and formatting, and TimerStore's save, load, backup fallback
 * and validation, each test on its own temp folder.
 */
using System; using System.IO; using ScavlandSurvivalTimer; using Xunit;
public class TimerTests
{
    /// <summary>
    /// Bind(…,10,100) starts at 10 s. The tick at 101 adds nothing, and 102.5 adds 1.5. After
    /// Invalidate, a gap over two seconds, a clock going backwards, or a tick that is not played
    /// all add nothing.
    /// </summary>
    [Fact] public void TickAddsOnlyPlayedGapsOfUpToTwoSeconds(){var t=new TimerCore();t.Bind("run",10,100);t.Tick(101,true);Assert.Equal(10,t.Seconds);t.Tick(102.5,true);Assert.Equal(11.5,t.Seconds);
        t.Invalidate();t.Tick(103.5,true);Assert.Equal(11.5,t.Seconds);t.Tick(106,true);t.Tick(105,true);Assert.Equal(11.5,t.Seconds);t.Tick(107,false);t.Tick(108,true);Assert.Equal(11.5,t.Seconds);}
    [Fact] public void FormatFloorsAndPads(){Assert.Equal("Time Survived: 01:02:05",TimerCore.Format(3725.9));Assert.Equal("Time Survived: 00:00:00",TimerCore.Format(-5));}
    static TimerStore Store()=>new TimerStore(Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N")));
    /// <summary>
    /// A run with no record loads as 0. When the primary file is corrupt, the backup still holds
    /// the previous save of 1.5.
    /// </summary>
    [Fact] public void SavedRecordLoadsBackAndFallsBackOnBackup(){var s=Store();Assert.Equal(0,s.Load("run"));s.Save("run",1.5);s.Save("run",2.5);Assert.Equal(2.5,s.Load("run"));File.WriteAllText(s.StatePath("run"),"{");Assert.Equal(1.5,s.Load("run"));}
    /// <summary>
    /// The copied file names run "run", so loading it as "other" must fail.
    /// </summary>
    [Fact] public void RefusesRecordsOfOtherRunsOrSchemasAndInvalidValues(){var s=Store();s.Save("run",1);File.Copy(s.StatePath("run"),s.StatePath("other"));Assert.Throws<InvalidDataException>(()=>s.Load("other"));
        File.WriteAllText(s.StatePath("new"),"{\"run\":\"new\",\"schema\":2,\"seconds\":1}");Assert.Throws<InvalidDataException>(()=>s.Load("new"));
        Assert.Throws<InvalidDataException>(()=>s.Save("",1));Assert.Throws<InvalidDataException>(()=>s.Save("run",-1));Assert.Throws<InvalidDataException>(()=>s.Save("run",double.NaN));}
}
