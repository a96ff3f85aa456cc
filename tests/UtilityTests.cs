/*
 * Tests the helper extensions for bundle names and folders, Transform search and destruction,
 * Animator clip lookup, ToStringEx, and WebRequest observables. The file tests use a throwaway
 * folder tree and the web tests use a local HttpListener; each fixture is built in its constructor
 * and torn down in Dispose. The web fixture's Serve loop records the first request body and can
 * hold back every reply until m_Release is set, which lets a test cancel a request while it is in
 * flight.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Assets.Plugins.MobaEditor.Scripts.BasicExtension;
using Plugins.MobaEditor.Scripts.BasicExtension;
using UniRx;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class FileExtensionTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID-named root per instance, so tests never share or collide on files.
        /// </summary>
        readonly string m_Root = Path.Combine(Path.GetTempPath(), "fileext-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Builds src/a.png, src/keep/b.txt, src/keep/deep/c.txt and src/skip/d.txt; the skip
        /// folder and the png file are what the filters exclude.
        /// </summary>
        public FileExtensionTests()
        {
            Directory.CreateDirectory(Path.Combine(m_Root, "src", "keep", "deep"));
            Directory.CreateDirectory(Path.Combine(m_Root, "src", "skip"));
            File.WriteAllText(Path.Combine(m_Root, "src", "a.png"), "a");
            File.WriteAllText(Path.Combine(m_Root, "src", "keep", "b.txt"), "b");
            File.WriteAllText(Path.Combine(m_Root, "src", "keep", "deep", "c.txt"), "c");
            File.WriteAllText(Path.Combine(m_Root, "src", "skip", "d.txt"), "d");
        }

        /// <summary>
        /// The recursive delete also removes the dst tree created by the copy test.
        /// </summary>
        public void Dispose() { Directory.Delete(m_Root, true); }

        [Fact]
        public void BundleNamesGainAndLoseTheSuffix()
        {
            // The suffix is appended only when it is missing, so applying it twice is harmless.
            Assert.Equal("ui/main.assetbundle", FileExtension.EnsureBundleNameSuffix("ui/main"));
            Assert.Equal("ui/main.assetbundle", FileExtension.EnsureBundleNameSuffix("ui/main.assetbundle"));
            // The folder part and the .assetbundle suffix are both removed; a bare name passes
            // through unchanged.
            Assert.Equal("main", FileExtension.GetAssetNameFromBundleName("ui/main.assetbundle"));
            Assert.Equal("main", FileExtension.GetAssetNameFromBundleName("main"));
            Assert.Equal(".png", FileExtension.GetSuffix("a/b.png"));
            // GetSuffix returns the extension with its dot, and null when there is none, including
            // for the empty string.
            Assert.Null(FileExtension.GetSuffix("noext"));
            Assert.Null(FileExtension.GetSuffix(""));
        }

        [Fact]
        public void ScanFolderSkipsFilteredPathsAndPassesPathsAfterTheRoot()
        {
            // Forward slashes keep EndsWith and the expected relative paths the same on every
            // platform.
            var root = m_Root.Replace('\\', '/') + "/src";
            var seen = new List<string>();
            // The filter returns true for paths to skip; the callback gets the root, the path
            // after the root and the extra arguments, here 7.
            FileExtension.ScanFolder(root, root, p => p.EndsWith("skip") || p.EndsWith(".png"),
                (r, file, args) => { Assert.Equal(root, r); Assert.Equal(7, args[0]); seen.Add(file); }, 7);
            // Sorted because the scan order is not part of what is checked.
            seen.Sort();
            Assert.Equal(new[] { "/keep/b.txt", "/keep/deep/c.txt" }, seen);
        }

        [Fact]
        public void CopyFolderSkipsExcludedFoldersAndCleanFolderKeepsTheFolder()
        {
            var src = m_Root.Replace('\\', '/') + "/src/";
            var dst = m_Root.Replace('\\', '/') + "/dst/";
            // The third argument names the folder to leave out; files nested two levels deep are
            // still copied.
            FileExtension.CopyFolder(src, dst, "skip");
            Assert.True(File.Exists(dst + "a.png"));
            Assert.True(File.Exists(dst + "keep/deep/c.txt"));
            Assert.False(Directory.Exists(dst + "skip"));
            File.WriteAllText(src + "a.png", "a2");
            // Copying again over an existing destination overwrites the file with the new content.
            FileExtension.CopyFolder(src, dst, "skip");
            Assert.Equal("a2", File.ReadAllText(dst + "a.png"));

            // CleanFolder empties the folder but keeps it, and calling it on a missing folder is
            // expected not to throw.
            FileExtension.CleanFolder(dst);
            Assert.True(Directory.Exists(dst));
            Assert.Empty(Directory.GetFileSystemEntries(dst));
            FileExtension.CleanFolder(dst + "missing");
        }
    }

    public class TransformExtTests : SceneTest
    {
        [Fact]
        public void FindsDepthFirstAndVisitsInPreOrder()
        {
            var root = new GameObject("root").transform;
            var a = new GameObject("a").transform; a.SetParent(root);
            var target1 = new GameObject("target").transform; target1.SetParent(a);
            var target2 = new GameObject("target").transform; target2.SetParent(root);

            // The search is depth-first, so the deeper target under a is found before root's
            // direct child, and the root matches its own name.
            Assert.Same(target1, root.FindChildByName("target"));
            Assert.Same(root, root.FindChildByName("root"));
            Assert.Null(root.FindChildByName("none"));

            var order = new List<Transform>();
            root.ExecuteActionForAllTransform(order.Add);
            // Pre-order: each parent comes before its children, and siblings come in creation
            // order.
            Assert.Equal(new[] { root, a, target1, target2 }, order);
        }

        [Fact]
        public void DestroyAllChildTakesEffectAfterTheFrame()
        {
            var root = new GameObject("root").transform;
            new GameObject("a").transform.SetParent(root);
            new GameObject("b").transform.SetParent(root);

            root.DestroyAllChild();
            // Both children still count right after the call; they are gone only once the frame
            // has run.
            Assert.Equal(2, root.childCount);
            EngineLoop.RunFrame(0.02f);
            Assert.Equal(0, root.childCount);
        }
    }

    public class AnimatorExtTests : SceneTest
    {
        [Fact]
        public void FindsTheFirstClipWithTheExactName()
        {
            var animator = new GameObject("a").AddComponent<Animator>();
            // With no controller assigned, the lookup returns null.
            Assert.Null(animator.GetAnimationClipByClipName("Run"));

            var first = new AnimationClip { name = "Run" };
            animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = new[] { new AnimationClip { name = "Idle" }, first, new AnimationClip { name = "Run" } }
            };
            // Of two clips named Run, the first in the array is returned, and the match is
            // case-sensitive.
            Assert.Same(first, animator.GetAnimationClipByClipName("Run"));
            Assert.Null(animator.GetAnimationClipByClipName("run"));
            Assert.Null(animator.GetAnimationClipByClipName(""));
            // Calling the extension on a null animator returns null rather than throwing.
            Assert.Null(((Animator)null).GetAnimationClipByClipName("Run"));
        }
    }

    public class ToStringExTests
    {
        [Fact]
        public void GivesTheSameTextAsToString()
        {
            Assert.Equal("Friday", DayOfWeek.Friday.ToStringEx());
            // Each value is asked for twice so that a second lookup must still give the same text.
            Assert.Equal("Friday", DayOfWeek.Friday.ToStringEx());
            Assert.Equal("Monday", DayOfWeek.Monday.ToStringEx());
            Assert.Equal(typeof(List<int>).ToString(), typeof(List<int>).ToStringEx());
            Assert.Equal(typeof(List<int>).ToString(), typeof(List<int>).ToStringEx());
        }
    }

    public class WebRequestExtensionsTests : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly string m_Prefix;
        readonly TaskCompletionSource<string> m_Body = new TaskCompletionSource<string>();
        /// <summary>
        /// Starts set, so replies go out at once unless a test resets it.
        /// </summary>
        readonly ManualResetEventSlim m_Release = new ManualResetEventSlim(true);

        public WebRequestExtensionsTests()
        {
            int port = 0;
            // Tries up to 20 random ports, because Start throws HttpListenerException when a port
            // is taken.
            for (int attempt = 0; attempt < 20 && !m_Listener.IsListening; attempt++)
            {
                port = new System.Random().Next(20000, 60000);
                m_Listener.Prefixes.Clear();
                m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { m_Listener.Start(); } catch (HttpListenerException) { }
            }
            m_Prefix = "http://127.0.0.1:" + port + "/";
            // Runs the serve loop on the thread pool so requests are answered while the test
            // blocks.
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync fails once the listener stops, which ends the loop.
                try { context = await m_Listener.GetContextAsync(); } catch { return; }
                // Only the first request body is kept; TrySetResult ignores the rest.
                using (var reader = new StreamReader(context.Request.InputStream)) m_Body.TrySetResult(reader.ReadToEnd());
                // Holds the reply for up to ten seconds while m_Release is reset.
                m_Release.Wait(TimeSpan.FromSeconds(10));
                var bytes = Encoding.UTF8.GetBytes("hello");
                // Writing can fail when the client has already aborted, so errors here are
                // ignored.
                try { context.Response.OutputStream.Write(bytes, 0, bytes.Length); context.Response.Close(); } catch { }
            }
        }

        /// <summary>
        /// Setting m_Release first keeps a held reply from blocking the loop before Stop ends it.
        /// </summary>
        public void Dispose() { m_Release.Set(); m_Listener.Stop(); }

        [Fact]
        public void GetsTheResponse()
        {
            var request = WebRequest.Create(m_Prefix + "get");
            // Timeout bounds the blocking Wait, so a lost response fails the test instead of
            // hanging it.
            using (var response = request.GetResponseAsObservable().Timeout(TimeSpan.FromSeconds(10)).Wait())
            using (var reader = new StreamReader(response.GetResponseStream()))
                Assert.Equal("hello", reader.ReadToEnd());
        }

        [Fact]
        public void WritesTheBodyToTheRequestStream()
        {
            var request = WebRequest.Create(m_Prefix + "post");
            request.Method = "POST";
            // The stream is disposed before the response is requested, which completes the request
            // body.
            using (var stream = request.GetRequestStreamAsObservable().Timeout(TimeSpan.FromSeconds(10)).Wait())
            {
                var bytes = Encoding.UTF8.GetBytes("body");
                stream.Write(bytes, 0, bytes.Length);
            }
            request.GetResponseAsObservable().Timeout(TimeSpan.FromSeconds(10)).Wait().Dispose();
            // The server's first request body is the posted text.
            Assert.Equal("body", m_Body.Task.Result);
        }

        [Fact]
        public void DisposingBeforeTheResponseAbortsWithoutAnError()
        {
            // The reply is held so the subscription can be disposed while the request is still
            // open.
            m_Release.Reset();
            var request = WebRequest.Create(m_Prefix + "slow");
            Exception error = null;
            bool gotValue = false;
            var subscription = request.GetResponseAsObservable().Subscribe(_ => gotValue = true, e => error = e);
            // The body being recorded proves the request reached the server before it is
            // cancelled.
            Assert.True(m_Body.Task.Wait(TimeSpan.FromSeconds(10)));
            subscription.Dispose();
            m_Release.Set();
            // Gives a late callback time to arrive; neither a value nor an error is expected.
            Thread.Sleep(300);
            Assert.Null(error);
            Assert.False(gotValue);
        }

        [Fact]
        public void BooleanDisposableRecordsDisposal()
        {
            var disposable = new BooleanDisposable();
            Assert.False(disposable.IsDisposed);
            disposable.Dispose();
            // A second Dispose is allowed, and IsDisposed stays true.
            disposable.Dispose();
            Assert.True(disposable.IsDisposed);
        }
    }
}
