/*
 * Builds one AutoMapper configuration that converts between mobile domain models, the table models
 * used by repositories, and web API data contracts. CreateConfig fills a single
 * MapperConfigurationExpression, first with repository maps and then with API maps, and turns it
 * into a MapperConfiguration. Many maps are declared in one direction and reversed with
 * ReverseMap, and member overrides written after ReverseMap apply only to the reverse leg. Dates
 * read back from tables are stamped with DateTimeKind.Utc through DateTime.SpecifyKind, which
 * changes only the Kind flag, not the clock value.
 */
using System;
using AutoMapper;
using AutoMapper.Configuration;
using Cyriro.Mobile.Models.Download;
using Cyriro.Mobile.Models.Job;
using Cyriro.Mobile.Models.Resource;
using Cyriro.Mobile.Models.Scheduler;
using Cyriro.Mobile.Models.Steps;
using Cyriro.Mobile.Models.Sync;
using WorkfloPlus.Core.Repositories.TableModels;
using WorkfloPlus.Core.WebApi.Collections.DataContracts;
using WorkfloPlus.Core.WebApi.Scheduler.DataContracts;
using WorkfloPlus.Core.WebApi.Workflows.DataContracts;

namespace WorkfloPlus.Core
{
    public static class AutoMapperConfig
    {
        /// <summary>
        /// All maps must be registered on the expression before it is passed to the
        /// MapperConfiguration constructor, which builds its type maps from what the expression
        /// holds at that point.
        /// </summary>
        public static MapperConfiguration CreateConfig()
        {
            var mapperConfig = new MapperConfigurationExpression();
            ConfigureRepositoryModelMappings(mapperConfig);
            ConfigureApiModelMappings(mapperConfig);

            return new MapperConfiguration(mapperConfig);
        }


        /// <summary>
        /// Registers the pairs that move data between domain models and their table models, mostly
        /// in both directions.
        /// </summary>
        private static void ConfigureRepositoryModelMappings(MapperConfigurationExpression cfg)
        {
            // Going to the table, JobInstanceId becomes Id and MetadataDb and HasSynced are not
            // set by the mapper; coming back, ReverseMap restores JobInstanceId from Id and the
            // three date overrides stamp Utc, so a stored 10:00 with Unspecified kind returns as
            // 10:00 Utc, and a null ScheduledDate stays null.
            cfg.CreateMap<JobInstanceModel, JobInstanceTableModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.JobInstanceId))
                .ForMember(dest => dest.MetadataDb, opt => opt.Ignore())
                .ForMember(dest => dest.HasSynced, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(dest => dest.LastUpdatedDate, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.LastUpdatedDate, DateTimeKind.Utc)))
                .ForMember(dest => dest.CreatedDate, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.CreatedDate, DateTimeKind.Utc)))
                .ForMember(dest => dest.ScheduledDate, opt => opt.MapFrom(src => src.ScheduledDate != null ? DateTime.SpecifyKind(src.ScheduledDate.Value, DateTimeKind.Utc) : (DateTime?) null));

            // JobId is stored as Id, and IsDeleted is never set by mapping a JobModel, so the
            // mapper does not change the deletion flag.
            cfg.CreateMap<JobModel, JobTableModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.JobId))
                .ForMember(dest => dest.IsDeleted, opt => opt.Ignore())
                .ReverseMap();

            // Id is ignored, so mapping a suggestion to its table model never supplies the table
            // key; the reverse leg matches members by name.
            cfg.CreateMap<Cyriro.Mobile.Models.Job.JobSuggestionModel, JobSuggestionTableModel>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.MetadataDb, opt => opt.Ignore())
                .ReverseMap();

            // Both types are named JobSuggestionModel, so full namespaces tell the API contract
            // and the domain model apart; members map by matching names in both directions.
            cfg.CreateMap<WebApi.Jobs.DataContracts.JobSuggestionModel, Cyriro.Mobile.Models.Job.JobSuggestionModel>()
                .ReverseMap();

            // VersionId is stored as Id and JobId is left for the caller to set; on the way back
            // only LastUpdated is restamped as Utc.
            cfg.CreateMap<JobVersionModel, JobVersionTableModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.VersionId))
                .ForMember(dest => dest.JobId, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(dest => dest.LastUpdated, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.LastUpdated, DateTimeKind.Utc)));

            // AssignedUserIdsDb is left unset by the mapper, as are the other members with a Db
            // suffix in these maps.
            cfg.CreateMap<ScheduledJobModel, ScheduledJobTableModel>()
                .ForMember(dest => dest.AssignedUserIdsDb, opt => opt.Ignore())
                .ReverseMap();

            cfg.CreateMap<ScheduledTask, ScheduledTaskTableModel>()
                .ReverseMap();

            // Step maps are written out in each direction instead of using ReverseMap, and this
            // direction also stamps Utc on dates as they go into the table; the six members with a
            // Db suffix are not set by the mapper.
            cfg.CreateMap<JobInstanceStepModel, JobInstanceStepTableModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.JobInstanceStepId))
                .ForMember(dest => dest.HierarchyStackDb, opt => opt.Ignore())
                .ForMember(dest => dest.ValuesDb, opt => opt.Ignore())
                .ForMember(dest => dest.ValueResourceIdsDb, opt => opt.Ignore())
                .ForMember(dest => dest.LocationDb, opt => opt.Ignore())
                .ForMember(dest => dest.MetadataDb, opt => opt.Ignore())
                .ForMember(dest => dest.TimeEventsDb, opt => opt.Ignore())
                .ForMember(dest => dest.Updated, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Updated, DateTimeKind.Utc)))
                .ForMember(dest => dest.Created, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Created, DateTimeKind.Utc)))
                .ForMember(dest => dest.Cancelled, opt => opt.MapFrom(src => src.Cancelled.HasValue ? DateTime.SpecifyKind(src.Cancelled.Value, DateTimeKind.Utc) : (DateTime?)null))
                .ForMember(dest => dest.Completed, opt => opt.MapFrom(src => src.Completed.HasValue ? DateTime.SpecifyKind(src.Completed.Value, DateTimeKind.Utc) : (DateTime?)null));

            // HierarchyStack and ChildStepModels are ignored, so a step loaded from a table comes
            // back without them filled by the mapper.
            cfg.CreateMap<JobInstanceStepTableModel, JobInstanceStepModel>()
                .ForMember(dest => dest.JobInstanceStepId, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.HierarchyStack, opt => opt.Ignore())
                .ForMember(dest => dest.ChildStepModels, opt => opt.Ignore())
                .ForMember(dest => dest.Updated, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Updated, DateTimeKind.Utc)))
                .ForMember(dest => dest.Created, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Created, DateTimeKind.Utc)))
                .ForMember(dest => dest.Cancelled, opt => opt.MapFrom(src => src.Cancelled.HasValue ? DateTime.SpecifyKind(src.Cancelled.Value, DateTimeKind.Utc) : (DateTime?)null))
                .ForMember(dest => dest.Completed, opt => opt.MapFrom(src => src.Completed.HasValue ? DateTime.SpecifyKind(src.Completed.Value, DateTimeKind.Utc) : (DateTime?)null));

            // PlatformTaskId is ignored going to the table, while the plain reverse map below
            // copies every member by name.
            cfg.CreateMap<JobInstanceSyncTask, JobInstanceSyncTaskTableModel>()
                .ForMember(dest => dest.PlatformTaskId, opt => opt.Ignore());

            cfg.CreateMap<JobInstanceSyncTaskTableModel, JobInstanceSyncTask>();

            cfg.CreateMap<WorkflowFileSyncTask, WorkflowFileSyncTaskTableModel>().ReverseMap();

            cfg.CreateMap<ResourceModel, ResourceTableModel>().ReverseMap();

            // Same shape as the job instance sync task: PlatformTaskId is skipped only in the
            // model-to-table direction.
            cfg.CreateMap<ResourceUploadSyncTask, ResourceUploadSyncTaskTableModel>()
                .ForMember(dest => dest.PlatformTaskId, opt => opt.Ignore());
            cfg.CreateMap<ResourceUploadSyncTaskTableModel, ResourceUploadSyncTask>();

            // Child steps follow the step pattern: ChildStepId becomes Id, the three members with
            // a Db suffix are skipped, and dates are stamped Utc.
            cfg.CreateMap<ChildStepModel, ChildStepTableModel>()
                .ForMember(dest => dest.Id, opt => opt.MapFrom(src => src.ChildStepId))
                .ForMember(dest => dest.ValuesDb, opt => opt.Ignore())
                .ForMember(dest => dest.MetadataDb, opt => opt.Ignore())
                .ForMember(dest => dest.ValueResourceIdsDb, opt => opt.Ignore())
                .ForMember(dest => dest.Updated, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Updated, DateTimeKind.Utc)))
                .ForMember(dest => dest.Created, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Created, DateTimeKind.Utc)))
                .ForMember(dest => dest.Cancelled, opt => opt.MapFrom(src => src.Cancelled.HasValue ? DateTime.SpecifyKind(src.Cancelled.Value, DateTimeKind.Utc) : (DateTime?)null))
                .ForMember(dest => dest.Completed, opt => opt.MapFrom(src => src.Completed.HasValue ? DateTime.SpecifyKind(src.Completed.Value, DateTimeKind.Utc) : (DateTime?)null));

            // Reading back, Id restores ChildStepId and each date is stamped Utc; null Cancelled
            // or Completed stay null.
            cfg.CreateMap<ChildStepTableModel, ChildStepModel>()
                .ForMember(dest => dest.ChildStepId, opt => opt.MapFrom(src => src.Id))
                .ForMember(dest => dest.Updated, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Updated, DateTimeKind.Utc)))
                .ForMember(dest => dest.Created, opt => opt.MapFrom(src => DateTime.SpecifyKind(src.Created, DateTimeKind.Utc)))
                .ForMember(dest => dest.Cancelled, opt => opt.MapFrom(src => src.Cancelled.HasValue ? DateTime.SpecifyKind(src.Cancelled.Value, DateTimeKind.Utc) : (DateTime?)null))
                .ForMember(dest => dest.Completed, opt => opt.MapFrom(src => src.Completed.HasValue ? DateTime.SpecifyKind(src.Completed.Value, DateTimeKind.Utc) : (DateTime?)null));

            // Download tasks, collections and post-data sync tasks map member for member by name
            // in both directions.
            cfg.CreateMap<DownloadTaskTableModel, DownloadTaskModel>().ReverseMap();

            cfg.CreateMap<CollectionTableModel, CollectionModel>().ReverseMap();;

            cfg.CreateMap<PostDataSyncTaskTableModel, PostDataSyncTask>()
                .ReverseMap();
        }


        /// <summary>
        /// Registers one-way maps from web API contracts to domain models.
        /// </summary>
        private static void ConfigureApiModelMappings(MapperConfigurationExpression cfg)
        {
            // TemplateId becomes JobId, and WorkflowVersion feeds both ActiveVersionId and the
            // nested JobVersionModel through ForPath, so a VersionId of v ends up in both places;
            // Author becomes AuthorUserName, LastUpdated is copied without Utc stamping, and
            // Comments is never set.
            cfg.CreateMap<MyWorkflow, JobModel>()
                .ForMember(dest => dest.JobId, opt => opt.MapFrom(src => src.TemplateId))
                .ForMember(dest => dest.Name, opt => opt.MapFrom(src => src.Name))
                .ForMember(dest => dest.ActiveVersionId, opt => opt.MapFrom(src => src.WorkflowVersion.VersionId))
                .ForMember(dest => dest.Comments, opt => opt.Ignore())
                .ForPath(dest => dest.JobVersionModel.VersionId, opt => opt.MapFrom(src => src.WorkflowVersion.VersionId))
                .ForPath(dest => dest.JobVersionModel.Version, opt => opt.MapFrom(src => src.WorkflowVersion.Version))
                .ForPath(dest => dest.JobVersionModel.LastUpdated, opt => opt.MapFrom(src => src.WorkflowVersion.LastUpdated))
                .ForPath(dest => dest.JobVersionModel.FileSizeInBytes, opt => opt.MapFrom(src => src.WorkflowVersion.FileSizeInBytes))
                .ForPath(dest => dest.JobVersionModel.AuthorUserName, opt => opt.MapFrom(src => src.WorkflowVersion.Author))
                .ForPath(dest => dest.JobVersionModel.Description, opt => opt.MapFrom(src => src.WorkflowVersion.Description));
        }
    }
}
