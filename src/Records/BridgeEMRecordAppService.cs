/*
 * Serves read-only queries over bridge EM records: the paged list and single-record reads
 * inherited from the ABP base class, a last-hour trend list, the latest record per client, alarm
 * counts and work-time counts. Lists are queried from the repository, while current-record and
 * work-time reads come from two distributed caches keyed by client id. A caller with the ViewAlarm
 * permission sees every record. Anyone else sees only 无告警 records, gets null in place of a cached
 * alarm record, and gets an empty alarm-type list.
 */
using Zalvotia.Ics.BridgeEM.Enums;
using Zalvotia.Ics.BridgeEM.Localization;
using Zalvotia.Ics.BridgeEM.Records.Ctos;
using Zalvotia.Ics.BridgeEM.Records.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;

namespace Zalvotia.Ics.BridgeEM.Records
{
    public class BridgeEMRecordAppService : ReadOnlyAppService<
           BridgeEMRecord,
           BridgeEMRecordDto,
           Guid,
           BridgeEMRecordGetListInput>,
           IBridgeEMRecordAppService
    {
        /// <summary>
        /// Single-record and list reads are gated by the same permission; ViewAlarm is checked
        /// separately on top of it.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Ics.BridgeEM.BridgeEMRecord";
        protected override string GetListPolicyName { get; set; } = "Ics.BridgeEM.BridgeEMRecord";

        private readonly IBridgeEMRecordRepository _repository;

        /// <summary>
        /// Latest record per client, keyed by client id; read by GetCurrentAsync and GetTimeReport.
        /// </summary>
        private readonly IDistributedCache<BridgeEMRecordDto, Guid> _clientRecordCache;
        /// <summary>
        /// Per-client work-time counters, keyed by client id; only GetWorkTimeListAsync reads it.
        /// </summary>
        private readonly IDistributedCache<BridgeEmWorkTimeCto, Guid> _clientWorkTimeCache;

        public BridgeEMRecordAppService(IBridgeEMRecordRepository repository,
            IDistributedCache<BridgeEMRecordDto, Guid> clientRecordCache,
            IDistributedCache<BridgeEmWorkTimeCto, Guid> clientWorkTimeCache)
            : base(repository)
        {
            // Makes L resolve keys against BridgeEMResource, which the alarm-type and work-time
            // lists use for their entry names.
            LocalizationResource = typeof(BridgeEMResource);
            ObjectMapperContext = typeof(BridgeEMApplicationModule);
            _repository = repository;
            _clientRecordCache = clientRecordCache;
            _clientWorkTimeCache = clientWorkTimeCache;
        }

        protected override async Task<IQueryable<BridgeEMRecord>> CreateFilteredQueryAsync(BridgeEMRecordGetListInput input)
        {
            // Each filter applies only when its input is set, and the time range is inclusive at
            // both ends. OnlyAlarm keeps states above 无告警, which are the states the rest of the
            // service treats as alarms.
            var queryable = (await base.CreateFilteredQueryAsync(input)).WhereIf(input.ClientId.HasValue, x => x.ClientId == input.ClientId)
                .WhereIf(input.StartTime.HasValue, x => x.RecordTime >= input.StartTime)
                .WhereIf(input.EndTime.HasValue, x => x.RecordTime <= input.EndTime)
                .WhereIf(input.OnlyAlarm, x => x.AlarmState > BridgeEMRecordAlarmState.无告警);
            var canSeeAll = await AuthorizationService.IsGrantedAsync("Ics.BridgeEM.BridgeEMRecord.ViewAlarm");
            // Without ViewAlarm the list is narrowed to 无告警 records, so combining this with
            // OnlyAlarm yields an empty result.
            if (!canSeeAll)
            {
                queryable = queryable.Where(x => x.AlarmState == BridgeEMRecordAlarmState.无告警);
            }

            return queryable;
        }
        public virtual async Task<ListResultDto<BridgeEMRecordMinDto>> GetMinListAsync(
           BridgeEMRecordGetListInput input)
        {
            // The window is the hour before the call, measured with local DateTime.Now. Rows come
            // oldest first and carry only four fields, with no paging and no ViewAlarm filter.
            var query = (await _repository.GetQueryableAsync()).Where(_ => _.ClientId == input.ClientId).Where(x => x.RecordTime >= DateTime.Now.AddHours(-1)).OrderBy(x => x.RecordTime).Select(x => new BridgeEMRecordMinDto
            {
                RecordTime = x.RecordTime,
                Wind = x.Wind,
                Main1W = x.Main1W,
                Main2W = x.Main2W
            });

            return new ListResultDto<BridgeEMRecordMinDto>(await AsyncExecuter.ToListAsync(query));
        }

        public virtual async Task<BridgeEMRecordDto> GetCurrentAsync(Guid clientId)
        {
            return await HideAlarmAsync(await _clientRecordCache.GetAsync(clientId));
        }

        /// <summary>
        /// Returns the record unchanged when the caller holds ViewAlarm or the record is in the 无告警
        /// state, otherwise null. On a cache miss, dto?.AlarmState is null, so the comparison is
        /// false and the result is null either way.
        /// </summary>
        private async Task<BridgeEMRecordDto> HideAlarmAsync(BridgeEMRecordDto dto) =>
            await AuthorizationService.IsGrantedAsync("Ics.BridgeEM.BridgeEMRecord.ViewAlarm") || dto?.AlarmState == BridgeEMRecordAlarmState.无告警 ? dto : null;

        /// <summary>
        /// Same cache read and alarm masking as GetCurrentAsync.
        /// </summary>
        public virtual async Task<BridgeEMRecordDto> GetTimeReport(Guid clientId)
        {
            return await HideAlarmAsync(await _clientRecordCache.GetAsync(clientId));
        }

        public virtual async Task<ListResultDto<BridgeEmAlarmTypeListDto>> GetAlarmTypeListAsync(
            GetAlarmTypeListInputDto input)
        {
            // Callers without ViewAlarm get an empty list rather than an error.
            var canSeeAll = await AuthorizationService.IsGrantedAsync("Ics.BridgeEM.BridgeEMRecord.ViewAlarm");
            if (!canSeeAll)
            {
                return new ListResultDto<BridgeEmAlarmTypeListDto>(new List<BridgeEmAlarmTypeListDto>());
            }

            // Unlike the list filter, StartTime is exclusive here while EndTime stays inclusive.
            // Each alarm state present yields one entry, named by the key BridgeEMRecordAlarmState
            // plus the state; states with no records in range produce no entry.
            var query = (await _repository.GetQueryableAsync())
                .Where(_ => _.AlarmState > BridgeEMRecordAlarmState.无告警)
                .WhereIf(input.ClientId != null, _ => _.ClientId == input.ClientId)
                .WhereIf(input.StartTime != null, _ => _.RecordTime > input.StartTime)
                .WhereIf(input.EndTime != null, _ => _.RecordTime <= input.EndTime)
                .GroupBy(_ => _.AlarmState).Select(
                    g => new BridgeEmAlarmTypeListDto
                    {
                        Name = L["BridgeEMRecordAlarmState." + g.Key.ToString()],
                        Count = g.Count()
                    });

            return new ListResultDto<BridgeEmAlarmTypeListDto>(await _repository.AsyncExecuter.ToListAsync(query));
        }

        public virtual async Task<ListResultDto<BridgeEmAlarmTypeListDto>> GetWorkTimeListAsync(
            GetAlarmTypeListInputDto input)
        {
            // A null ClientId looks up Guid.Empty, and a missing cache entry falls back to a fresh
            // object. So eight entries come back even on a miss, with their counts at default
            // values.
            var bridgeEmWorkTimeCto = await _clientWorkTimeCache.GetAsync(input.ClientId ?? default) ?? new BridgeEmWorkTimeCto();

            // Entries reuse the alarm-type name/count shape and keep this fixed order: Main1,
            // Leng1, Wid1, Main2, Leng2, Wid2, WhLeng, WhWid.
            var result = new List<BridgeEmAlarmTypeListDto>();
            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.Main1Pos"],
                Count = bridgeEmWorkTimeCto.Main1PosCount
            });

            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.Leng1Pos"],
                Count = bridgeEmWorkTimeCto.Leng1PosCount
            });

            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.Wid1Pos"],
                Count = bridgeEmWorkTimeCto.Wid1PosCount
            });

            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.Main2Pos"],
                Count = bridgeEmWorkTimeCto.Main2PosCount

            });

            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.Leng2Pos"],
                Count = bridgeEmWorkTimeCto.Leng2PosCount
            });

            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.Wid2Pos"],
                Count = bridgeEmWorkTimeCto.Wid2PosCount

            });

            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.WhLengPos"],
                Count = bridgeEmWorkTimeCto.WhLengPosCount
            });

            result.Add(new BridgeEmAlarmTypeListDto
            {
                Name = L["HomeGJGLJGZSJDB.WhWidPos"],
                Count = bridgeEmWorkTimeCto.WhWidPosCount
            });

            return new ListResultDto<BridgeEmAlarmTypeListDto>(result);
        }
    }
}
