/*
 * Queues per-view animations and plays them as one batch on a shared C1Animation lasting 500 ms
 * with circle-out easing. Each scheduled view is added to a list and a fire-and-forget run is
 * started; that run first waits for the viewer's scroll layout, then takes a one-slot semaphore so
 * only one batch plays at a time. Animate cancels the batch in progress before queuing a new one,
 * and only Collapse entries currently produce a change, a fade of the view from opaque to
 * transparent.
 */
using Android.Views;
using C1.Android.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace C1.Android.Viewer
{

    internal class FlexViewerAnimationManager
    {
        /// <summary>
        /// Holds one slot, so a later trigger waits until the running batch finishes and releases
        /// it.
        /// </summary>
        private SemaphoreSlim _animationsSemaphore = new SemaphoreSlim(1);
        /// <summary>
        /// Set only while a batch is playing and reset to null afterwards, so StopAnimations has
        /// nothing to cancel between runs.
        /// </summary>
        private CancellationTokenSource _animationCTS;
        private List<FlexViewerAnimation> _animations = new List<FlexViewerAnimation>();
        private FlexViewer _flexViewer;

        internal FlexViewerUpdateAnimation UpdateAnimation { get; private set; }

        public FlexViewerAnimationManager(FlexViewer flexViewer)
        {
            _flexViewer = flexViewer;
            this.UpdateAnimation = new FlexViewerUpdateAnimation()
            {
                Duration = TimeSpan.FromMilliseconds(500),
                Easing = C1Easing.CircleOut
            };
        }

        private async void TriggerAnimations(int delayMilliseconds)
        {
            var acquired = false;
            try
            {
                await _flexViewer.WaitScrollLayoutUpdatedAsync();

                await _animationsSemaphore.WaitAsync();
                acquired = true;

                // A run started by an earlier schedule may already have drained the list, in which
                // case this run does nothing.
                if (_animations.Count > 0)
                {
                    // Copies before clearing, so views scheduled during the delay go to the next
                    // run.
                    var animations = _animations.ToList();
                    _animations.Clear();

                    _animationCTS = new CancellationTokenSource();

                    await Task.Delay(delayMilliseconds);

                    await RunAnimationsAsync(animations, _animationCTS.Token);

                }
            }
            catch
            {
            }
            finally
            {
                _animationCTS = null;
                if (acquired)
                    _animationsSemaphore.Release();
            }
        }

        private async Task RunAnimationsAsync(List<FlexViewerAnimation> animations, CancellationToken cancellationToken)
        {
            var changes = new List<FlexViewerAnimationChange>();

            foreach (var animation in animations)
            {
                // Other kinds produce no change and are dropped from the batch.
                if (animation.Kind == FlexViewerAnimationKind.Collapse)
                {
                    var change = new FlexViewerAnimationChange
                    {
                        Control = animation.Control,
                    };
                    if (change != null)
                    {
                        change.OpacityStart = 1;
                        change.OpacityEnd = 0;
                        changes.Add(change);
                    }
                }
            }

            var cancellationRegistration = cancellationToken.Register(() =>
            {
                FinishAnimation(changes);
            });

            await UpdateAnimation.AnimateAsync(p =>
            {
                foreach (var change in changes)
                {
                    if (change.OpacityStart != 1 || change.OpacityEnd != 1)
                    {
                        // Linear blend by progress p: fading 1 to 0 at p = 0.25 sets alpha 0.75.
                        change.Control.SetAlpha(change.OpacityStart + (change.OpacityEnd - change.OpacityStart) * p);
                    }
                    change.Control.SetClipToRect(null);
                }
            }, cancellationToken);

            cancellationRegistration.Dispose();

            // On cancellation the registration above already called FinishAnimation, so this keeps
            // it to one call.
            if (!cancellationToken.IsCancellationRequested)
                FinishAnimation(changes);
        }

        internal void ScheduleAnimation(View control, FlexViewerAnimationKind animateKind, int delayMillisec)
        {
            _animations.Add(new FlexViewerAnimation { Kind = animateKind, Control = control });
            // Not awaited; the queued entry is picked up once the trigger gets the semaphore.
            TriggerAnimations(delayMillisec);
        }

        private void FinishAnimation(List<FlexViewerAnimationChange> changes)
        {
        }


        private void StopAnimations()
        {
            _animationCTS?.Cancel();
        }

        /// <summary>
        /// The displayTime value is used as the delay before the batch starts playing.
        /// </summary>
        internal void Animate(View control, FlexViewerAnimationKind animateKind, int displayTime)
        {
            StopAnimations();
            ScheduleAnimation(control, animateKind, displayTime);
        }
    }
}
