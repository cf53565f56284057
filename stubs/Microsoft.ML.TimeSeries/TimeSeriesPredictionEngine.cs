// Stand-in for the Microsoft.ML.TimeSeries package (not served): the time-series engine the code
// creates, handing each prediction on to Microsoft.ML's own prediction engine.
namespace Microsoft.ML.Transforms.TimeSeries
{
    public sealed class TimeSeriesPredictionEngine<TSrc, TDst> where TSrc : class where TDst : class, new()
    {
        private readonly PredictionEngine<TSrc, TDst> _engine;

        internal TimeSeriesPredictionEngine(PredictionEngine<TSrc, TDst> engine) => _engine = engine;

        public void Predict(TSrc example, ref TDst prediction) => _engine.Predict(example, ref prediction);
    }

    public static class PredictionFunctionExtensions
    {
        public static TimeSeriesPredictionEngine<TSrc, TDst> CreateTimeSeriesEngine<TSrc, TDst>(this ITransformer transformer, MLContext env)
            where TSrc : class where TDst : class, new()
            => new TimeSeriesPredictionEngine<TSrc, TDst>(env.Model.CreatePredictionEngine<TSrc, TDst>(transformer));
    }
}
