/*
 * Holds the state of the trace window: projectors eligible for tracing, filtered once when the
 * view model is built, plus a selection flag and a slider interval that both raise ReactiveUI
 * change notifications. Running a trace is handed on to ZprojectorControl.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using WelmeTor.Model;

namespace WelmeTor.ViewModel
{
    /// <summary>
    /// 通信トレース画面のビューモデル
    /// </summary>
    public class TraceWindowViewModel : ReactiveObject
    {
        private bool _isItemSelected;
        /// <summary>
        /// The setter stores any value it is given unchanged.
        /// </summary>
        private double _traceInterval = 5;

        public TraceWindowViewModel(List<Zprojector> projectors)
        {
            // Zコマンド対応で電源ONのプロジェクターのみ
            Projectors = ZprojectorControl.GetTraceProjector(projectors);
        }

        /// <summary>
        /// Fixed at construction, so a projector that changes power state later is neither added
        /// nor removed.
        /// </summary>
        public List<Zprojector> Projectors { get; }

        public bool IsItemSelected { get => _isItemSelected; set => this.RaiseAndSetIfChanged(ref _isItemSelected, value); }

        /// <summary>
        /// トレース間隔(分、1～60)。スライダーのValueにバインドする
        /// </summary>
        public double TraceInterval { get => _traceInterval; set => this.RaiseAndSetIfChanged(ref _traceInterval, value); }

        /// <summary>
        /// Hands back the control task as it is, so the caller awaits it and cancels through ct.
        /// pjs may be any list, not only Projectors.
        /// </summary>
        public Task Trace(List<Zprojector> pjs, KindOfTrace kindOfTrace, CancellationToken ct)
        {
            return ZprojectorControl.TraceAsync(pjs, kindOfTrace, ct);
        }
    }
}
