/*
 * Shared base for recorders that append one converted item per stream event while recording.
 * BeginRecording runs the BeforeBeginRecording hook and then attaches to the stream; EndRecording
 * detaches first and then runs AfterEndRecording. Subclasses supply ConvertData and may drop
 * samples by overriding IsInputValid.
 */
namespace EyeXFramework
{
    using System;
    using System.Collections.Generic;

    using Tobii.GazeViewer.Common;

    public abstract class EyeXStreamRecorder<TIn, TOut> : IDataRecorder<TOut>
        where TIn : EventArgs
    {
        private List<TOut> _recordedData = new List<TOut>();

        private readonly IEyeXStream<TIn> _eyeXStream;

        protected EyeXStreamRecorder(IEyeXStream<TIn> eyeXStream)
        {
            this._eyeXStream = eyeXStream;
        }

        protected IEnumerable<TOut> Data
        {
            get
            {
                return this._recordedData;
            }
        }

        public void Reset()
        {
            // A new list replaces the old one, so a sequence returned earlier by ObtainData still
            // holds the earlier samples.
            this._recordedData = new List<TOut>();
        }

        public void BeginRecording()
        {
            this.BeforeBeginRecording();
            this._eyeXStream.Next += this.NextHandler;
        }

        public void EndRecording()
        {
            this._eyeXStream.Next -= this.NextHandler;
            this.AfterEndRecording();
        }

        public IEnumerable<TOut> ObtainData()
        {
            // Returns the list itself rather than a copy, so samples recorded after this call show
            // up through it.
            return this._recordedData;
        }

        protected virtual void BeforeBeginRecording()
        {
        }

        protected virtual void AfterEndRecording()
        {
        }

        protected virtual bool IsInputValid(TIn data)
        {
            return true;
        }

        protected void RecordData(TIn data)
        {
            if (this.IsInputValid(data))
            {
                this._recordedData.Add(this.ConvertData(data));    
            }            
        }

        protected abstract TOut ConvertData(TIn data);

        private void NextHandler(object sender, TIn e)
        {
            this.RecordData(e);
        }
    }
}
