using System;
using System.Collections.Generic;
using dalnetix;
using dalnetix.Data;
using Xunit;

namespace QuadClient.Tests.Framework
{
    // The quads reach the host only through CQuadEnvironment._item; the client (prileto_net CQuads.init) sets the callbacks.
    public class CQuadEnvironmentTests
    {
        /// <summary>
        /// This stands in for the host's tag registry: the listeners per tag id, as the client's
        /// callbacks would keep them.
        /// </summary>
        private readonly Dictionary<int, List<CQuadEnvironment.DelegateOnTagChanged>> hostTags =
            new Dictionary<int, List<CQuadEnvironment.DelegateOnTagChanged>>();
        private readonly List<string> hostWrites = new List<string>();

        /// <summary>
        /// _item is one shared instance. xUnit builds a new test class instance per test, so each
        /// test points the callbacks at its own fresh lists.
        /// </summary>
        public CQuadEnvironmentTests()
        {
            CQuadEnvironment env = CQuadEnvironment._item;
            env.cbRegisterTag = (id, action) =>
            {
                if (!hostTags.ContainsKey(id)) hostTags[id] = new List<CQuadEnvironment.DelegateOnTagChanged>();
                hostTags[id].Add(action);
            };
            // The indexer throws for an id that was never registered; release is only expected
            // after a register.
            env.cbReleaseTag = (id, action) => hostTags[id].Remove(action);
            env.cbWriteTagNum = (id, value) => hostWrites.Add(id + "=" + value);
            env.cbWriteTagText = (id, text) => hostWrites.Add(id + "=" + text);
        }

        private void HostTagChanged(int id, double value, string text)
        {
            // The list is copied first, so a listener may release itself while being called.
            foreach (CQuadEnvironment.DelegateOnTagChanged action in hostTags[id].ToArray()) action(id, value, text);
        }

        [Fact]
        public void TagRegistersEachListenerOnceWithTheHostAndWritesThroughIt()
        {
            List<string> seen = new List<string>();
            CQuadEnvironment.DelegateOnTagChanged first = (id, v, t) => seen.Add("first " + v);
            CQuadEnvironment.DelegateOnTagChanged second = (id, v, t) => seen.Add("second " + v);
            Tag tag = new Tag(12);

            tag.Register(first);
            tag.Register(second);
            // Registering the same delegate again must not add a second host call; seen shows
            // "second" once.
            tag.Register(second);
            HostTagChanged(12, 21.5, "21.5");
            Assert.Equal(new[] { "first 21.5", "second 21.5" }, seen);

            tag.SetValue(1);
            tag.SetText("on");
            Assert.Equal(new[] { "12=1", "12=on" }, hostWrites);

            // Release removes every listener of the tag at the host, not just one.
            tag.Release();
            Assert.Empty(hostTags[12]);

            Tag single = new Tag(13);   // one listener only: it is released at the host as well
            single.Register(first);
            single.Release();
            Assert.Empty(hostTags[13]);
        }

        [Fact]
        public void TagWithoutIdStaysAwayFromTheHost()
        {
            // Id 0 means no tag: the host dictionary gets no key at all.
            new Tag(0).Register((id, v, t) => { });
            Assert.Empty(hostTags);
        }

        [Fact]
        public void ForegroundAndRoomChangesReachEveryRegisteredQuadOnce()
        {
            List<string> seen = new List<string>();
            CQuadEnvironment.DelegateOnForegroundChanged quad = front => seen.Add("front " + front);
            CQuadEnvironment env = CQuadEnvironment._item;
            env.registerForegroundChange(quad);
            // The duplicate registration is delivered once, as the single "front False" shows.
            env.registerForegroundChange(quad);
            env.registerSelectedRoomChange((id, name) => seen.Add("room " + id + " " + name));

            env.forgroundChanged(false);
            env.selectedRoomChanged(3, "Kitchen");

            Assert.Equal(new[] { "front False", "room 3 Kitchen" }, seen);
        }

        [Fact]
        public void CallsBeforeTheClientSetItsCallbacksAreDropped()
        {
            // A fresh instance has no callbacks. Each call must then do nothing rather than throw,
            // and the url builder returns null.
            CQuadEnvironment env = new CQuadEnvironment();
            env.sendBroadcast("key", "value");
            env.getMsgArchiv(1, 10, (key, date, text) => { });
            Assert.Null(env.buildCamArchivPicUrl(1, 2));

            env.cbBuildCamArchivPicUrl = (arch, pic) => new Uri("http://127.0.0.1/quad/camarch/pic/" + arch + "/" + pic);
            // Only the path is compared, so the host part of the built url does not matter.
            Assert.Equal("/quad/camarch/pic/1/2", env.buildCamArchivPicUrl(1, 2).AbsolutePath);
        }
    }
}
