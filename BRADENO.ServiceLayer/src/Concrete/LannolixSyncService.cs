/*
 * Synchronises projects and per-project inclinometer data between the local store and a REST sync
 * endpoint, using a knowledge-exchange handshake. Init must run first because it builds the shared
 * RestClient and stores the user id and company id that every request uses. Each sync round posts
 * our sync knowledge, and a 201 Created reply carries the server's package. That package is merged
 * locally, and only if the merge succeeds is our new data computed against the server's knowledge
 * and uploaded with a PUT. Failures are logged and turned into a Result type, and the
 * multi-project loop reports progress and errors through the messenger and the notification
 * service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using BRADENO.BusinessObjects;
using BRADENO.BusinessObjects.Messages;
using BRADENO.ServiceLayer.Abstract;
using BRADENO.ServiceLayer.DataService.Abstract;
using BRADENO.ServiceLayer.Synchronisation.Abstract;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using RestSharp.Authenticators;
using DALTEDOR.Sync;
using System.Linq;
using System.Net;
using BRADENO.ServiceLayer.Synchronisation.Concrete;
using DALTEDOR.Sync.BusinessObjects;

namespace BRADENO.ServiceLayer.Concrete
{
    /// <summary>
    /// Holds one RestClient and the identity values set by Init, and these are reused by every sync
    /// call until Dispose releases the client.
    /// </summary>
    public class LannolixSyncService : ILannolixSyncService
    {
        #region Fields

        /// <summary>
        /// Created by Init and left null if Init was never called or client construction threw;
        /// later requests through it then fail and end in the callers' catch blocks.
        /// </summary>
        private RestClient _apiRestClient;
        private string _hostAdress;
        private string _userId;
        private Guid _companyGlobalId;

        private readonly Logger _logger = LogManager.GetLogger("LannolixSyncProjectsService");
        private IProjectDataService _projectDataService;
        private ISyncProjectDataManager _syncProjectDataManager;
        private ISyncInclinometerDataManager _syncInclinometerDataManager;
        private IMessenger _messenger;
        private INotificationService _notificationService;

        #endregion //Fields

        #region Constructors


        /// <summary>
        /// Only stores the injected collaborators; no network setup happens here, so Init must
        /// still be called before any sync method.
        /// </summary>
        public LannolixSyncService(IMessenger messenger, INotificationService notificationService, IProjectDataService projectDataService, ISyncProjectDataManager syncProjectDataManager, ISyncInclinometerDataManager syncInclinometerDataManager)
        {
            _messenger = messenger;
            _notificationService = notificationService;
            _projectDataService = projectDataService;
            _syncProjectDataManager = syncProjectDataManager;
            _syncInclinometerDataManager = syncInclinometerDataManager;
        }

        #endregion //Constructors

        #region Methods

        /// <summary>
        /// Calling Init again replaces the stored values and builds a new client without disposing
        /// the previous one.
        /// </summary>
        public void Init(string hostAddress, string password, string userId, Guid companyGlobalId)
        {
            _hostAdress = hostAddress;
            _userId = userId;
            _companyGlobalId = companyGlobalId;
            try
            {

                // The base address is the host plus "/api/v1/sync", so a request for "projects"
                // resolves to host + "/api/v1/sync/projects". Every request authenticates with
                // Basic credentials, using the fixed user name "WebApi" and the supplied password.
                var options = new RestClientOptions(_hostAdress + "/api/v1/sync")
                {
                    Authenticator = new HttpBasicAuthenticator("WebApi", password),
                    UseDefaultCredentials = true
                };

                _apiRestClient = new RestClient(options);

            }
            catch (Exception e)
            {
                // Only logs, so a bad host address surfaces later as failed sync results rather
                // than as an exception from Init.
                _logger.Error(e, "Init RestClient failed: " + e.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Publicly-visible, parameterless dispose method.
        /// For deterministic release of resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); //Finalization is now unnecessary.
        }

        /// <summary>
        /// For those who are coming from other Managed environment (Java et. al).
        /// Allows for similar construct as, the universal "try-catch-finally" block.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false the call comes from a finalizer, so the managed RestClient
            // is left untouched.
            if (disposing) //If not called from GC as IDisposable.Dispose()
            {
                // The null-conditional covers a client that Init never created.
                _apiRestClient?.Dispose();
            }      
        }
        #endregion //IDisposable Members

        /// <summary>
        /// Never throws for sync problems. A non-201 reply gives ServerSideException, a merge code
        /// other than Success gives AppSideGeneralException, and any exception, including a failed
        /// upload, also gives AppSideGeneralException.
        /// </summary>
        public async Task<Result> SyncProjectsAsync(CancellationToken cancellationToken)
        {
            var result = new Result();
            try
            {
                RestRequest request = new RestRequest("projects", Method.Post);
                request.AddQueryParameter("userId", _userId);

                // The company id scopes the knowledge sent, and the server answers with the data
                // we lack relative to it.
                var ourSyncKnowledge = _syncProjectDataManager.GetOurSyncKnowledge(_companyGlobalId, true);
                var jsonString = JsonConvert.SerializeObject(ourSyncKnowledge);
                request.AddJsonBody(jsonString);

                RestResponse displayKnowledgeResponse = await _apiRestClient.ExecutePostAsync(request, cancellationToken);

                // Only 201 Created is treated as a valid handshake reply; every other status, 200
                // OK included, takes the error branch.
                if (displayKnowledgeResponse.StatusCode == HttpStatusCode.Created)
                {
                    // The package supplies the server's replica id, its data and its knowledge;
                    // null content or a missing Data member throws and lands in the catch below.
                    var partnerSyncDataPackage = JsonConvert.DeserializeObject<SyncDataPackageDto<SyncProjectDataDto>>(displayKnowledgeResponse.Content);
                    _logger.Info(partnerSyncDataPackage.Data.Projects.Count + " new projects from server");
                    var syncReturnCode = _syncProjectDataManager.MergeOurDataWithPartnerData(_companyGlobalId, partnerSyncDataPackage.ReplicaId, partnerSyncDataPackage.Data);

                    switch (syncReturnCode)
                    {
                        case SyncReturnCodes.Success:
                            // The upload runs only after a successful merge, because GetOurNewData
                            // uses the partner knowledge from this same package.
                            await SyncProjectsToServer(partnerSyncDataPackage, cancellationToken);
                            break;
                        case SyncReturnCodes.OutOfPartnerKnowledge:
                            break;
                        case SyncReturnCodes.ReplicaIdNotUnique:
                            break;
                        case SyncReturnCodes.InvalidPartnerSyncPackage:
                            break;
                        case SyncReturnCodes.ModifiedOnOurSide:
                            break;
                    }


                    // Every merge code except Success maps to AppSideGeneralException, so the
                    // caller cannot tell those codes apart.
                    result.ResultType = syncReturnCode == SyncReturnCodes.Success ? ResultTypes.Success : ResultTypes.AppSideGeneralException;
                }
                else
                {
                    _logger.Error($"{_hostAdress}/api/v1/sync/projects?userId={_userId} failed. Status code: '{displayKnowledgeResponse.StatusCode}' Status description: '{displayKnowledgeResponse.StatusDescription}'");
                    result.ResultType = ResultTypes.ServerSideException;
                }
            }
            catch (Exception e)
            {
                result.ResultType = ResultTypes.AppSideGeneralException;
                _logger.Error(e, $"Sync projects failed.");
            }

            return result;
        }

        /// <summary>
        /// Computes what the server has not yet seen, based on the replica id and knowledge it
        /// reported, and PUTs that data to the same "projects" resource.
        /// </summary>
        private async Task SyncProjectsToServer(SyncDataPackageDto<SyncProjectDataDto> partnerSyncDataPackage, CancellationToken cancellationToken)
        {
            var syncProjectDataDto = _syncProjectDataManager.GetOurNewData(_companyGlobalId, partnerSyncDataPackage.ReplicaId, partnerSyncDataPackage.Knowledge);
            var jsonString = JsonConvert.SerializeObject(syncProjectDataDto);
            RestRequest request = new RestRequest("projects", Method.Put);
            request.AddQueryParameter("userId", _userId);
            request.AddJsonBody(jsonString);

            RestResponse putResponse = await _apiRestClient.ExecutePutAsync(request, cancellationToken);

            // Only 200 OK is accepted. BadRequest falls through to default, so any other status
            // throws, and the calling method's catch turns that into AppSideGeneralException.
            switch (putResponse.StatusCode)
            {
                case HttpStatusCode.OK:
                    break;
                case HttpStatusCode.BadRequest:
                default:
                    throw new InvalidOperationException($"Upload of projects failed. Status code: '{putResponse.StatusCode}' Status description: '{putResponse.StatusDescription}'");
            }
        }

        /// <summary>
        /// Syncs each non-deleted project of the company in turn. One project's failure does not
        /// stop the loop; it is reported through the notification service.
        /// </summary>
        public async Task SyncInclinometerDataAsync(CancellationToken cancellationToken)
        {
            // Where is deferred, so Count() and the foreach each enumerate the returned collection
            // separately.
            var projects = _projectDataService.Get(_companyGlobalId).Where(x => x.Deleted == false);
            var totalProjects = projects.Count();
            // Held as a double so the percentage is not integer division; with 4 projects, the
            // second completion sends 2 / 4 * 100 = 50.
            double projectCounter = 0;
            foreach (var project in projects)
            {
                _messenger.Send<ProgressInformationMessage>(new ProgressInformationMessage(){ProgressMessage = "Syncing data for " + project.Name});
                var result = await SyncInclinometerDataAsync(cancellationToken, project.GlobalId);
                projectCounter++;
                // Both branches send the same percentage, so the progress bar advances whether or
                // not the project synced.
                switch (result.ResultType)
                {
                    case ResultTypes.Success:
                        _messenger.Send<ProgressInformationMessage>(new ProgressInformationMessage(){Percent = (projectCounter / totalProjects) * 100});
                        break;
                    default:
                        _notificationService.Error("Error syncing data for " + project.Name + ": " + result.ErrorMessage);
                        _messenger.Send<ProgressInformationMessage>(new ProgressInformationMessage(){Percent = (projectCounter / totalProjects) * 100});
                        break;
                }
            }
        }

        /// <summary>
        /// Follows the same handshake as the project sync, scoped to one project through the
        /// projectGlobalId query parameter.
        /// </summary>
        public async Task<Result> SyncInclinometerDataAsync(CancellationToken cancellationToken, Guid projectGlobalId)
        {
            var result = new Result();
            try
            {
                RestRequest request = new RestRequest("inclinometer/data", Method.Post);
                request.AddQueryParameter("userId", _userId);
                // The "N" format writes the Guid as 32 hex digits with no hyphens.
                request.AddQueryParameter("projectGlobalId", projectGlobalId.ToString("N"));

                var ourSyncKnowledge = _syncInclinometerDataManager.GetOurSyncKnowledge(_companyGlobalId, projectGlobalId, true);
                var jsonString = JsonConvert.SerializeObject(ourSyncKnowledge);
                request.AddJsonBody(jsonString);

                RestResponse displayKnowledgeResponse = await _apiRestClient.ExecutePostAsync(request, cancellationToken);

                if (displayKnowledgeResponse.StatusCode == HttpStatusCode.Created)
                {
                    var partnerSyncDataPackage = JsonConvert.DeserializeObject<SyncDataPackageDto<SyncInclinometerDataDto>>(displayKnowledgeResponse.Content);

                    // Unlike the project path, the ReturnCode reported by the server is checked
                    // before anything is merged, and any non-Success code skips both the merge and
                    // the upload.
                    switch (partnerSyncDataPackage.ReturnCode)
                    {
                        case SyncReturnCodes.Success:
                            _logger.Info(partnerSyncDataPackage.Data.InDeviceMeasuringPoints.Count + " new InDeviceMeasuringPoints from server");
                            _logger.Info(partnerSyncDataPackage.Data.InMeasurements.Count + " new InMeasurements from server");
                            var syncReturnCode = _syncInclinometerDataManager.MergeOurDataWithPartnerData(_companyGlobalId,
                                projectGlobalId, partnerSyncDataPackage.ReplicaId, partnerSyncDataPackage.Data);
                            switch (syncReturnCode)
                            {
                                case SyncReturnCodes.Success:
                                    // Success is set only after the upload returns; if it throws,
                                    // the catch below overrides the result with
                                    // AppSideGeneralException.
                                    await SyncInclinometerDataToServer(projectGlobalId, partnerSyncDataPackage, cancellationToken);
                                    result.ResultType = ResultTypes.Success;
                                    break;
                                default:
                                    result.ResultType = ResultTypes.AppSideGeneralException;
                                    break;
                            }
                            break;
                        default:
                            result.ResultType = ResultTypes.AppSideGeneralException;
                            break;
                    }
                }
                else
                {
                    _logger.Error($"{_hostAdress}/api/v1/sync/projects?userId={_userId} failed. Status code: '{displayKnowledgeResponse.StatusCode}' Status description: '{displayKnowledgeResponse.StatusDescription}'");
                    result.ResultType = ResultTypes.ServerSideException;
                }
            }
            catch (Exception e)
            {
                result.ResultType = ResultTypes.AppSideGeneralException;
                _logger.Error(e, $"Sync projects failed.");
            }

            return result;
        }

        /// <summary>
        /// Sends our inclinometer data for one project that the server's knowledge does not yet
        /// cover, repeating the userId and projectGlobalId query parameters used in the handshake.
        /// </summary>
        private async Task SyncInclinometerDataToServer(Guid projectGlobalId, SyncDataPackageDto<SyncInclinometerDataDto> partnerSyncDataPackage, CancellationToken cancellationToken)
        {
            var syncInclinometerDataDto = _syncInclinometerDataManager.GetOurNewData(_companyGlobalId, projectGlobalId, partnerSyncDataPackage.ReplicaId, partnerSyncDataPackage.Knowledge);
            var jsonString = JsonConvert.SerializeObject(syncInclinometerDataDto);
            RestRequest request = new RestRequest("inclinometer/data", Method.Put);
            request.AddQueryParameter("userId", _userId);
            request.AddQueryParameter("projectGlobalId", projectGlobalId.ToString("N"));
            request.AddJsonBody(jsonString);

            RestResponse putResponse = await _apiRestClient.ExecutePutAsync(request, cancellationToken);

            // As in the project upload, any status other than 200 OK throws, and the per-project
            // sync reports that as AppSideGeneralException.
            switch (putResponse.StatusCode)
            {
                case HttpStatusCode.OK:
                    break;
                case HttpStatusCode.BadRequest:
                default:
                    throw new InvalidOperationException($"Upload of inclinometer data failed. Status code: '{putResponse.StatusCode}' Status description: '{putResponse.StatusDescription}'");
            }
        }

        #endregion //Methods
    }
}
