/*
 * Loads a procedure from a job file through the storage provider and hands the file's stream to
 * the procedure factory. LoadProcedure checks the location, resolves it to a path, and reads the
 * file only when it exists. It returns null when the file is missing or when an IOException is
 * raised, which is logged. Any other exception reaches the caller.
 */
using System;
using System.IO;
using Exception = Cyriro.Mobile.Application.Support.Error.Exception;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.StorageProvider;
using Cyriro.Mobile.Externals.ProcedureProProxy;

namespace WorkfloPlus.Core.Services
{
    public class ProcedureProService : IProcedureProService
    {
        private readonly IStorageProvider<Stream> _storageProvider;
        private readonly IProcedureFactory _procedureFactory;
        private readonly ILogger _logger;

        public ProcedureProService(IStorageProvider<Stream> storageProvider, IProcedureFactory procedureFactory, ILogger logger)
        {
            _storageProvider = storageProvider;
            _procedureFactory = procedureFactory;
            _logger = logger;
        }

        public IProcedure LoadProcedure(string jobFileLocation)
        {
            IProcedure procedure = null;

            // This check runs before the try block, so a null or empty location throws to the
            // caller instead of being logged.
            Exception.Throw.IfNullOrEmpty(jobFileLocation, nameof(jobFileLocation));

            try
            {
                var path = _storageProvider.GetPath(false, jobFileLocation);
                
                if (_storageProvider.CheckFileExists(path))
                {
                    // The stream is disposed as soon as CreateProcedure returns, so the factory
                    // must finish reading it inside that call.
                    using (var stream = _storageProvider.Retrieve(path))
                    {
                        procedure = _procedureFactory.CreateProcedure(stream);
                    }
                }
            }
            catch (IOException e)
            {
                _logger.Error($"Error when loading file \"{jobFileLocation}\"", e);
            }

            return procedure;
        }
    }
}
