using System;
using System.Reflection;
using BRADENO.ServiceLayer.Abstract;

namespace BRADENO.ServiceLayer.Concrete
{
    public class SoundHandler : ISoundHandler, IDisposable
    {
        public SoundHandler()
        {
            var _assembly = Assembly.GetExecutingAssembly();
            // GetManifestResourceStream returns null instead of throwing when no embedded resource
            // has this exact name, so each stream here may be null.
            var saveStream = _assembly.GetManifestResourceStream("LANNELIO.ServiceLayer.Sounds.Save.wav");
            var searchStream = _assembly.GetManifestResourceStream("LANNELIO.ServiceLayer.Sounds.Search.wav");
            var errorStream = _assembly.GetManifestResourceStream("LANNELIO.ServiceLayer.Sounds.Error.wav");
        }

        #region Methods

        #region IDisposable Members

        /// <summary>
        /// Publicly-visible, parameterless dispose method.
        /// For deterministic release of resources.
        /// </summary>
        public void Dispose()
        {
            // Passing true tells overrides that the call came from user code, so managed members
            // may still be released; a finalizer would pass false.
            Dispose(true);
            GC.SuppressFinalize(this); //Finalization is now unnecessary.
        }

        /// <summary>
        /// For those who are coming from other Managed environment (Java et. al).
        /// Allows for similar construct as, the universal "try-catch-finally" block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion //IDisposable Members

        #region SoundHandler Members

        public void PlaySearchSignalAsync()
        { }

        public void Stop()
        { }

        #endregion
        public void PlayErrorSignalAsync()
        { }

        public void PlaySaveSignalAsync()
        { }

        #endregion //Methods
    }
}
