using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using Xunit;

namespace MT.Tests
{
    /// <summary>The console's touch and keyboard as a user meets them: what is on top takes a click; typing.</summary>
    [Collection("Global")]
    public class ConsoleJobTests
    {
        [Fact]
        public void J12_AButtonUnderTheInputBlockerTakesNoClick()
        {
            JobRun.Start(() =>
            {
                Assert.True(JobRun.WaitForServer());
                Assert.Null(JobRun.Do("click UIRoot/DebugMenuCanvas/OpenButton"));
                JobRun.Frames(2);
                Assert.Null(JobRun.Do("click UIRoot/DebugMenuCanvas/Panel/Content/Command" + GameSystem.CommandManager.Commands.FindIndex(c => c.Name == "일반 일일 보상 출석 시간 수정")));
                JobRun.Frames(60);
                Assert.Null(JobRun.Do("click UIRoot/DialogCanvas/InputDialog/OkButton"));
                // The change waits for the server behind the input blocker.
                for (int i = 0; i < 300 && PlayerLoop.FindActive("UIRoot/InputBlockCanvas/Blocker") == null; i++)
                    PlayerLoop.RunFrame();
                Assert.Equal("click: the touch lands on 'UIRoot/InputBlockCanvas/Blocker', which is on top (nothing handles a click)", JobRun.Do("click UIRoot/TitleCanvas/Touch"));
                JobRun.Frames(300);
                Assert.Equal(AppStateModule.State.Title, JobRun.State);
            });
        }

        [Fact]
        public void J40_ADevCommandTakesATypedNumberAndRefusesAnEmptyField()
        {
            JobRun.Start(() =>
            {
                Assert.True(JobRun.WaitForServer());
                const string dialog = "UIRoot/DialogCanvas/InputDialog/";
                void AddInfiniteBooster(string typed)
                {
                    Assert.Null(JobRun.Do("click UIRoot/DebugMenuCanvas/OpenButton"));
                    JobRun.Frames(2);
                    Assert.Null(JobRun.Do("click UIRoot/DebugMenuCanvas/Panel/Content/Command" + GameSystem.CommandManager.Commands.FindIndex(c => c.Name == "무제한 부스터 30분 추가")));
                    JobRun.Frames(60);
                    if (typed != null)
                        Assert.Null(JobRun.Do("type " + dialog + "InputField " + typed));
                    Assert.Null(JobRun.Do("click " + dialog + "OkButton"));
                    JobRun.Frames(60);
                }
                Assert.Equal(ServerItemType.InfiniteBoosterBomb, InfiniteBooster.TranslateInfiniteItem(1));
                var end = BasicStorage.InfiniteBoosterBombEndTime;
                AddInfiniteBooster(null);
                Assert.Equal(end, BasicStorage.InfiniteBoosterBombEndTime);
                AddInfiniteBooster("2");
                Assert.True(BasicStorage.InfiniteBoosterBombEndTime > end);
                Assert.True(InfiniteBooster.IsInfiniteTime(ServerItemType.InfiniteBoosterBomb));
                Assert.Null(PlayerLoop.FindActive(dialog));
            });
        }
    }
}
