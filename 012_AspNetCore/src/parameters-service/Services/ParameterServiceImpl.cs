/*
 * Exposes a parameter and units registry over gRPC: each call converts its protobuf message into
 * ForgeParametersCLR or ForgeUnitsCLR objects, registers or queries them on one ParametersEngine
 * and the UnitsEngine it hands out, and reports failure inside the response object instead of as a
 * gRPC status. Every engine access runs while holding _lock, through Execute or inside the lock
 * block of RegisterParametersBatch. Things must be registered before what refers to them: a unit's
 * dimension before the unit, units before a measurable spec, and spec and group before a
 * parameter. The batch path registers all of these itself; the single-parameter calls register
 * only the parameter plus any dimensions met during unit conversion. Ping and Shutdown touch no
 * engine state.
 */
using Grpc.Core;
using ForgeParametersCLR;
using ForgeUnitsCLR;
using System.Linq;
using GrpcParameterService = Autodesk.ParameterService.Grpc.ParameterService;
using RegisterSpecRequest = Autodesk.ParameterService.Grpc.RegisterSpecRequest;
using RegisterSpecResponse = Autodesk.ParameterService.Grpc.RegisterSpecResponse;
using IsRegisteredRequest = Autodesk.ParameterService.Grpc.IsRegisteredRequest;
using IsRegisteredResponse = Autodesk.ParameterService.Grpc.IsRegisteredResponse;
using RegisterBooleanParameterRequest = Autodesk.ParameterService.Grpc.RegisterBooleanParameterRequest;
using RegisterStringParameterRequest = Autodesk.ParameterService.Grpc.RegisterStringParameterRequest;
using RegisterInt64ParameterRequest = Autodesk.ParameterService.Grpc.RegisterInt64ParameterRequest;
using RegisterFloat64ParameterRequest = Autodesk.ParameterService.Grpc.RegisterFloat64ParameterRequest;
using RegisterParameterResponse = Autodesk.ParameterService.Grpc.RegisterParameterResponse;
using RegisterTaxonRequest = Autodesk.ParameterService.Grpc.RegisterTaxonRequest;
using RegisterTaxonResponse = Autodesk.ParameterService.Grpc.RegisterTaxonResponse;
using RegisterDimensionRequest = Autodesk.ParameterService.Grpc.RegisterDimensionRequest;
using RegisterDimensionResponse = Autodesk.ParameterService.Grpc.RegisterDimensionResponse;
using RegisterUnitRequest = Autodesk.ParameterService.Grpc.RegisterUnitRequest;
using RegisterUnitResponse = Autodesk.ParameterService.Grpc.RegisterUnitResponse;
using GetSchemaRequest = Autodesk.ParameterService.Grpc.GetSchemaRequest;
using GetSchemaResponse = Autodesk.ParameterService.Grpc.GetSchemaResponse;
using RegisterParametersBatchRequest = Autodesk.ParameterService.Grpc.RegisterParametersBatchRequest;
using RegisterParametersBatchResponse = Autodesk.ParameterService.Grpc.RegisterParametersBatchResponse;
using RegisterParameterItem = Autodesk.ParameterService.Grpc.RegisterParameterItem;
using ParameterSchemaResultItem = Autodesk.ParameterService.Grpc.ParameterSchemaResultItem;
using Spec = Autodesk.ParameterService.Grpc.Spec;
using GrpcPrimitiveType = Autodesk.ParameterService.Grpc.LegacyPrimitiveType;
using GrpcSchemaFormat = Autodesk.ParameterService.Grpc.SchemaFormat;
using GrpcUnitSystem = Autodesk.ParameterService.Grpc.UnitSystem;
using IntRange = Autodesk.ParameterService.Grpc.IntRange;
using FloatRange = Autodesk.ParameterService.Grpc.FloatRange;
using Measurable = Autodesk.ParameterService.Grpc.Measurable;
using Unit = Autodesk.ParameterService.Grpc.Unit;
using Taxon = Autodesk.ParameterService.Grpc.Taxon;
using PingRequest = Autodesk.ParameterService.Grpc.PingRequest;
using PingResponse = Autodesk.ParameterService.Grpc.PingResponse;
using ShutdownRequest = Autodesk.ParameterService.Grpc.ShutdownRequest;
using ShutdownResponse = Autodesk.ParameterService.Grpc.ShutdownResponse;

namespace Autodesk.ParameterService.Services;

public class ParameterServiceImpl : GrpcParameterService.ParameterServiceBase
{
    /// <summary>
    /// Returned verbatim by Ping so callers can see which service build answered.
    /// </summary>
    private const string Version = "1.0.0";
    
    /// <summary>
    /// All registered specs, taxa, parameters and, through getUnitsEngine, dimensions and units
    /// live in this one engine; nothing else in the class holds registry state.
    /// </summary>
    private readonly ParametersEngine _parametersEngine = new();
    /// <summary>
    /// Serialises every read and write of _parametersEngine and its units engine, including the
    /// registrations that the converter helpers perform as a side effect.
    /// </summary>
    private readonly System.Threading.Lock _lock = new();

    #region Core Operations

    /// <summary>
    /// Registers only the spec itself; if it is measurable, ConvertToForgeSpec converts its units,
    /// which registers their dimensions but not the units, so those units are expected to be
    /// registered already, for example through RegisterUnit.
    /// </summary>
    public override Task<RegisterSpecResponse> RegisterSpec(RegisterSpecRequest request, ServerCallContext context)
    {
        return Execute(
            () =>
            {
                // The units engine is passed so a Measurable section is converted; without it
                // ConvertToForgeSpec drops the measurable part entirely.
                var forgeSpec = ConvertToForgeSpec(request.Spec, _parametersEngine.getUnitsEngine());
                _parametersEngine.registerSpec(forgeSpec);
                return new RegisterSpecResponse { Success = true };
            },
            ex => new RegisterSpecResponse { Success = false, ErrorMessage = ex.Message }
        );
    }

    /// <summary>
    /// Any exception from the engine is reported as IsRegistered = false, so a failing lookup
    /// cannot be told apart from an unknown TypeId.
    /// </summary>
    public override Task<IsRegisteredResponse> IsRegistered(IsRegisteredRequest request, ServerCallContext context)
    {
        // Runs under the lock like every other engine call, so the answer reflects a state no
        // concurrent registration is midway through.
        return Execute(
            () => new IsRegisteredResponse { IsRegistered = _parametersEngine.isRegistered(request.TypeId) },
            _ => new IsRegisteredResponse { IsRegistered = false }
        );
    }

    #endregion

    #region Parameter Registration

    /// <summary>
    /// The four typed registration calls differ only in how the Parameter is built: boolean passes
    /// no range, string an empty StringRange, and the numeric kinds a converted range.
    /// </summary>
    public override Task<RegisterParameterResponse> RegisterBooleanParameter(
        RegisterBooleanParameterRequest request, ServerCallContext context)
    {
        // The lambda receives the converted spec and group from ExecuteRegisterParameter, so
        // conversion failures and engine failures both surface as Success = false.
        return ExecuteRegisterParameter(request.Spec, request.Group, (spec, group) => new ForgeParametersCLR.Parameter(
            request.SchemaId, request.Name, spec, group,
            request.Description, request.SampleText, request.ReadOnly
        ));
    }

    public override Task<RegisterParameterResponse> RegisterStringParameter(
        RegisterStringParameterRequest request, ServerCallContext context)
    {
        return ExecuteRegisterParameter(request.Spec, request.Group, (spec, group) => new ForgeParametersCLR.Parameter(
            request.SchemaId, request.Name, spec, new StringRange(), group,
            request.Description, request.SampleText, request.ReadOnly
        ));
    }

    public override Task<RegisterParameterResponse> RegisterInt64Parameter(
        RegisterInt64ParameterRequest request, ServerCallContext context)
    {
        // A missing Range in the request becomes the default IntRange built in
        // ConvertToForgeIntRange rather than an error.
        return ExecuteRegisterParameter(request.Spec, request.Group, (spec, group) => new ForgeParametersCLR.Parameter(
            request.SchemaId, request.Name, spec, ConvertToForgeIntRange(request.Range), group,
            request.Description, request.SampleText, request.ReadOnly
        ));
    }

    public override Task<RegisterParameterResponse> RegisterFloat64Parameter(
        RegisterFloat64ParameterRequest request, ServerCallContext context)
    {
        // A missing Range becomes the default FloatRange from ConvertToForgeFloatRange.
        return ExecuteRegisterParameter(request.Spec, request.Group, (spec, group) => new ForgeParametersCLR.Parameter(
            request.SchemaId, request.Name, spec, ConvertToForgeFloatRange(request.Range), group,
            request.Description, request.SampleText, request.ReadOnly
        ));
    }

    #endregion

    #region Taxa and Dimensions

    /// <summary>
    /// Groups and disciplines are both Taxon messages and share the same conversion; only the
    /// engine method chosen differs.
    /// </summary>
    public override Task<RegisterTaxonResponse> RegisterGroup(RegisterTaxonRequest request, ServerCallContext context)
    {
        return Execute(
            () =>
            {
                // Not guarded by isRegistered, so whatever the engine does with a duplicate
                // TypeId, including throwing, comes back as Success = false with its message.
                _parametersEngine.registerGroup(ConvertToForgeTaxon(request.Taxon));
                return new RegisterTaxonResponse { Success = true };
            },
            ex => new RegisterTaxonResponse { Success = false, ErrorMessage = ex.Message }
        );
    }

    public override Task<RegisterTaxonResponse> RegisterDiscipline(RegisterTaxonRequest request, ServerCallContext context)
    {
        return Execute(
            () =>
            {
                _parametersEngine.registerDiscipline(ConvertToForgeTaxon(request.Taxon));
                return new RegisterTaxonResponse { Success = true };
            },
            ex => new RegisterTaxonResponse { Success = false, ErrorMessage = ex.Message }
        );
    }

    /// <summary>
    /// Idempotent: when the TypeId is already known the call still returns Success = true without
    /// touching the engine.
    /// </summary>
    public override Task<RegisterDimensionResponse> RegisterDimension(RegisterDimensionRequest request, ServerCallContext context)
    {
        return Execute(
            () =>
            {
                var unitsEngine = _parametersEngine.getUnitsEngine();
                // The Dimension is built before the registration check, so a bad SchemaFormat or
                // constructor failure is reported even for an already-registered id.
                var dimension = new ForgeUnitsCLR.Dimension(
                    request.Dimension.TypeId,
                    ConvertToForgeSchemaFormat(request.Dimension.SchemaFormat)
                );
                // Checked against the units engine, which holds dimensions and units, not against
                // the parameters engine.
                if (!unitsEngine.isRegistered(request.Dimension.TypeId))
                {
                    unitsEngine.registerDimension(dimension);
                }
                return new RegisterDimensionResponse { Success = true };
            },
            ex => new RegisterDimensionResponse { Success = false, ErrorMessage = ex.Message }
        );
    }

    /// <summary>
    /// Idempotent like RegisterDimension; converting the unit first also registers its dimension if
    /// missing, even when the unit itself is already present.
    /// </summary>
    public override Task<RegisterUnitResponse> RegisterUnit(RegisterUnitRequest request, ServerCallContext context)
    {
        return Execute(
            () =>
            {
                var unitsEngine = _parametersEngine.getUnitsEngine();
                // Must precede the isRegistered check because ConvertToForgeUnit is what ensures
                // the unit's dimension exists.
                var unit = ConvertToForgeUnit(request.Unit, unitsEngine);
                if (!unitsEngine.isRegistered(request.Unit.TypeId))
                {
                    unitsEngine.registerUnit(unit);
                }
                return new RegisterUnitResponse { Success = true };
            },
            ex => new RegisterUnitResponse { Success = false, ErrorMessage = ex.Message }
        );
    }

    #endregion

    #region Schema Operations

    /// <summary>
    /// A null schema from the engine becomes an empty SchemaJson with Success still true, so an
    /// empty string rather than a failure marks an unknown schema id.
    /// </summary>
    public override Task<GetSchemaResponse> GetSchema(GetSchemaRequest request, ServerCallContext context)
    {
        return Execute(
            () => new GetSchemaResponse
            {
                Success = true,
                SchemaJson = _parametersEngine.getSchema(request.SchemaId) ?? string.Empty
            },
            ex => new GetSchemaResponse { Success = false, ErrorMessage = ex.Message }
        );
    }

    /// <summary>
    /// Processes the items in request order under a single lock hold, so no other call can
    /// interleave with the batch; each item gets exactly one entry in Results and fails
    /// independently of the others.
    /// </summary>
    public override Task<RegisterParametersBatchResponse> RegisterParametersBatch(
        RegisterParametersBatchRequest request, ServerCallContext context)
    {
        // Stays true when individual items fail; it turns false only if something outside the
        // per-item try throws, and item failures are read from Results.
        var response = new RegisterParametersBatchResponse { Success = true };

        try
        {
            lock (_lock)
            {
                foreach (var item in request.Parameters)
                {
                    var itemResult = new ParameterSchemaResultItem();
                    // The schema id is read before registration so it is recorded in the result
                    // even when registration throws; an unset oneof yields an empty id.
                    var schemaId = item.ParameterCase switch
                    {
                        RegisterParameterItem.ParameterOneofCase.BooleanParameter => item.BooleanParameter.SchemaId,
                        RegisterParameterItem.ParameterOneofCase.StringParameter => item.StringParameter.SchemaId,
                        RegisterParameterItem.ParameterOneofCase.Int64Parameter => item.Int64Parameter.SchemaId,
                        RegisterParameterItem.ParameterOneofCase.Float64Parameter => item.Float64Parameter.SchemaId,
                        _ => ""
                    };
                    itemResult.SchemaId = schemaId;

                    try
                    {
                        // Each case defers Parameter construction to RegisterSingleParameter,
                        // which first registers the spec, group, discipline and units the
                        // parameter depends on.
                        switch (item.ParameterCase)
                        {
                            case RegisterParameterItem.ParameterOneofCase.BooleanParameter:
                                RegisterSingleParameter(item.BooleanParameter.Spec, item.BooleanParameter.Group, 
                                    (spec, group) => new ForgeParametersCLR.Parameter(
                                        item.BooleanParameter.SchemaId, item.BooleanParameter.Name, spec, group,
                                        item.BooleanParameter.Description, item.BooleanParameter.SampleText,
                                        item.BooleanParameter.ReadOnly));
                                break;

                            case RegisterParameterItem.ParameterOneofCase.StringParameter:
                                RegisterSingleParameter(item.StringParameter.Spec, item.StringParameter.Group,
                                    (spec, group) => new ForgeParametersCLR.Parameter(
                                        item.StringParameter.SchemaId, item.StringParameter.Name, spec,
                                        new StringRange(), group, item.StringParameter.Description,
                                        item.StringParameter.SampleText, item.StringParameter.ReadOnly));
                                break;

                            case RegisterParameterItem.ParameterOneofCase.Int64Parameter:
                                RegisterSingleParameter(item.Int64Parameter.Spec, item.Int64Parameter.Group,
                                    (spec, group) => new ForgeParametersCLR.Parameter(
                                        item.Int64Parameter.SchemaId, item.Int64Parameter.Name, spec,
                                        ConvertToForgeIntRange(item.Int64Parameter.Range), group,
                                        item.Int64Parameter.Description, item.Int64Parameter.SampleText,
                                        item.Int64Parameter.ReadOnly));
                                break;

                            case RegisterParameterItem.ParameterOneofCase.Float64Parameter:
                                RegisterSingleParameter(item.Float64Parameter.Spec, item.Float64Parameter.Group,
                                    (spec, group) => new ForgeParametersCLR.Parameter(
                                        item.Float64Parameter.SchemaId, item.Float64Parameter.Name, spec,
                                        ConvertToForgeFloatRange(item.Float64Parameter.Range), group,
                                        item.Float64Parameter.Description, item.Float64Parameter.SampleText,
                                        item.Float64Parameter.ReadOnly));
                                break;

                            // An item with no parameter set is reported and skipped; continue
                            // jumps past the Add at the loop end, so the result is added only
                            // once.
                            default:
                                itemResult.Success = false;
                                itemResult.ErrorMessage = "Unknown parameter type";
                                response.Results.Add(itemResult);
                                continue;
                        }

                        // Reached only when registration did not throw; the schema is then fetched
                        // for the item's own schema id so the reply carries the resulting JSON.
                        itemResult.Success = true;
                        itemResult.SchemaJson = _parametersEngine.getSchema(schemaId) ?? string.Empty;
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps one bad item from aborting the loop; the remaining
                        // items are still registered.
                        itemResult.Success = false;
                        itemResult.ErrorMessage = ex.Message;
                    }

                    response.Results.Add(itemResult);
                }
            }
        }
        catch (Exception ex)
        {
            response.Success = false;
            response.ErrorMessage = ex.Message;
        }

        return Task.FromResult(response);
    }

    /// <summary>
    /// Registers everything a parameter depends on, in dependency order, then the parameter:
    /// discipline, units, spec, group, parameter. Each step skips ids already registered and
    /// ignores exceptions whose message contains "registered", so repeating the same spec or group
    /// across batch items does not fail later items.
    /// </summary>
    private void RegisterSingleParameter(Spec grpcSpec,
        Taxon? grpcGroup, Func<ForgeParametersCLR.Spec, ForgeParametersCLR.Taxon?, ForgeParametersCLR.Parameter> createParameter)
    {
        var unitsEngine = _parametersEngine.getUnitsEngine();

        if (grpcSpec.Discipline != null)
        {
            var disciplineId = grpcSpec.Discipline.TypeId;
            // A discipline whose TypeId equals the group's is not registered as a discipline here;
            // the group step below registers that id as a group instead. With no group,
            // grpcGroup?.TypeId is null and the comparison always passes.
            if (disciplineId != grpcGroup?.TypeId && !_parametersEngine.isRegistered(disciplineId))
            {
                try { _parametersEngine.registerDiscipline(ConvertToForgeTaxon(grpcSpec.Discipline)); }
                catch (Exception ex) when (ex.Message.Contains("registered")) { }
            }
        }


        // Units are registered before ConvertToForgeSpec builds the Measurable, and converting
        // each unit registers its dimension first, so dimension, unit and spec are created in that
        // order.
        if (grpcSpec.Measurable != null)
        {
            foreach (var unit in grpcSpec.Measurable.ApplicableUnits)
            {
                var forgeUnit = ConvertToForgeUnit(unit, unitsEngine);
                if (!unitsEngine.isRegistered(unit.TypeId))
                    unitsEngine.registerUnit(forgeUnit);
            }
            // The storage unit may be absent from ApplicableUnits, so it is registered on its own;
            // when it is missing, ConvertToForgeMeasurable falls back to the first applicable
            // unit, already handled by the loop.
            if (grpcSpec.Measurable.StorageUnit != null)
            {
                var storageUnit = ConvertToForgeUnit(grpcSpec.Measurable.StorageUnit, unitsEngine);
                if (!unitsEngine.isRegistered(grpcSpec.Measurable.StorageUnit.TypeId))
                    unitsEngine.registerUnit(storageUnit);
            }
        }

        // The spec is converted even when already registered, because the Parameter is built from
        // this converted instance either way.
        var forgeSpec = ConvertToForgeSpec(grpcSpec, unitsEngine);
        if (!_parametersEngine.isRegistered(grpcSpec.TypeId))
        {
            try { _parametersEngine.registerSpec(forgeSpec); }
            catch (Exception ex) when (ex.Message.Contains("registered")) { }
        }

        // Stays null for ungrouped parameters and is passed as null to the createParameter
        // callback.
        ForgeParametersCLR.Taxon? forgeGroup = null;
        if (grpcGroup != null)
        {
            forgeGroup = ConvertToForgeTaxon(grpcGroup);
            if (!_parametersEngine.isRegistered(grpcGroup.TypeId))
            {
                try { _parametersEngine.registerGroup(forgeGroup); }
                catch (Exception ex) when (ex.Message.Contains("registered")) { }
            }
        }
        // Not guarded by an isRegistered check or a message filter, so a failure here, such as a
        // duplicate parameter, fails the item.
        _parametersEngine.registerParameter(createParameter(forgeSpec, forgeGroup));
    }

    #endregion

    #region Health

    /// <summary>
    /// Answers without taking the lock, so it responds even while a long batch holds it.
    /// </summary>
    public override Task<PingResponse> Ping(PingRequest request, ServerCallContext context)
    {
        return Task.FromResult(new PingResponse
        {
            Healthy = true,
            Version = Version
        });
    }

    public override Task<ShutdownResponse> Shutdown(ShutdownRequest request, ServerCallContext context)
    {
        // Exit is scheduled on a background task after a short delay so this method can return its
        // acknowledgement first; the process then ends with exit code 0 whatever other calls are
        // running.
        _ = Task.Run(async () =>
        {
            await Task.Delay(100);
            Environment.Exit(0);
        });
        return Task.FromResult(new ShutdownResponse { Acknowledged = true });
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Wraps a synchronous engine action: the lock is taken inside the try, so an exception thrown
    /// by the action releases the lock and is turned into an error response by onError instead of a
    /// gRPC fault. The result is always an already-completed task.
    /// </summary>
    private Task<T> Execute<T>(Func<T> action, Func<Exception, T> onError)
    {
        try
        {
            lock (_lock)
            {
                return Task.FromResult(action());
            }
        }
        catch (Exception ex)
        {
            return Task.FromResult(onError(ex));
        }
    }

    /// <summary>
    /// Converts spec and group and registers the parameter in one locked step; unlike
    /// RegisterSingleParameter it does not register the spec, group or units it refers to.
    /// </summary>
    private Task<RegisterParameterResponse> ExecuteRegisterParameter(
        Spec grpcSpec,
        Taxon? grpcGroup,
        Func<ForgeParametersCLR.Spec, ForgeParametersCLR.Taxon?, ForgeParametersCLR.Parameter> createParameter)
    {
        return Execute(
            () =>
            {
                var forgeSpec = ConvertToForgeSpec(grpcSpec, _parametersEngine.getUnitsEngine());
                var forgeGroup = grpcGroup != null ? ConvertToForgeTaxon(grpcGroup) : null;
                _parametersEngine.registerParameter(createParameter(forgeSpec, forgeGroup));
                return new RegisterParameterResponse { Success = true };
            },
            ex => new RegisterParameterResponse { Success = false, ErrorMessage = ex.Message }
        );
    }

    #endregion

    #region Type Converters

    /// <summary>
    /// Builds the engine's Spec from the message. The measurable part is converted only when both a
    /// Measurable and a unitsEngine are given, and the context is always Context.Unknown.
    /// </summary>
    private static ForgeParametersCLR.Spec ConvertToForgeSpec(Spec grpcSpec, UnitsEngine? unitsEngine = null)
    {
        // Throws ArgumentException for primitive types the switch in ConvertToForgePrimitiveType
        // does not list, which callers report as a failed response.
        var valueType = new ForgeParametersCLR.ValueType(ConvertToForgePrimitiveType(grpcSpec.PrimitiveType));
        var schemaFormat = ConvertToForgeSchemaFormat(grpcSpec.SchemaFormat);
        var discipline = grpcSpec.Discipline != null ? ConvertToForgeTaxon(grpcSpec.Discipline) : null;

        ForgeParametersCLR.Measurable? measurable = null;
        if (grpcSpec.Measurable != null && unitsEngine != null)
        {
            measurable = ConvertToForgeMeasurable(grpcSpec.Measurable, unitsEngine);
        }

        return new ForgeParametersCLR.Spec(
            grpcSpec.TypeId, grpcSpec.Name, valueType, measurable,
            schemaFormat, discipline, Context.Unknown
        );
    }

    /// <summary>
    /// Used for groups and disciplines alike; the result carries no indication of which kind of
    /// taxon it is.
    /// </summary>
    private static ForgeParametersCLR.Taxon ConvertToForgeTaxon(Taxon grpcTaxon)
    {
        return new ForgeParametersCLR.Taxon(
            grpcTaxon.TypeId, grpcTaxon.Name,
            ConvertToForgeSchemaFormat(grpcTaxon.SchemaFormat)
        );
    }

    private static LegacyPrimitiveType ConvertToForgePrimitiveType(GrpcPrimitiveType grpcType)
    {
        // Maps four protobuf values to the matching LegacyPrimitiveType; any other value throws.
        return grpcType switch
        {
            GrpcPrimitiveType.Boolean => LegacyPrimitiveType.Boolean,
            GrpcPrimitiveType.Integer => LegacyPrimitiveType.Integer,
            GrpcPrimitiveType.String => LegacyPrimitiveType.String,
            GrpcPrimitiveType.Measurable => LegacyPrimitiveType.Measurable,
            _ => throw new ArgumentException($"Unknown primitive type: {grpcType}")
        };
    }

    private static ForgeUnitsCLR.SchemaFormat ConvertToForgeSchemaFormat(GrpcSchemaFormat grpcFormat)
    {
        // Every input, listed or not, maps to PROPERTY_SET, so the requested format never changes
        // the result.
        return grpcFormat switch
        {
            GrpcSchemaFormat.PropertySet => ForgeUnitsCLR.SchemaFormat.PROPERTY_SET,
            _ => ForgeUnitsCLR.SchemaFormat.PROPERTY_SET
        };
    }

    private static ForgeUnitsCLR.UnitSystem ConvertToForgeUnitSystem(GrpcUnitSystem grpcSystem)
    {
        // Metric and Imperial map directly; every other value, including an unset one, becomes
        // Imperial.
        return grpcSystem switch
        {
            GrpcUnitSystem.Metric => ForgeUnitsCLR.UnitSystem.Metric,
            GrpcUnitSystem.Imperial => ForgeUnitsCLR.UnitSystem.Imperial,
            _ => ForgeUnitsCLR.UnitSystem.Imperial
        };
    }

    private static ForgeParametersCLR.IntRange ConvertToForgeIntRange(IntRange? grpcRange)
    {
        // With no range in the request the result has hasMin true with minimum 0 and hasMax false,
        // so only the lower bound is set.
        if (grpcRange == null) return new ForgeParametersCLR.IntRange(true, 0L, false, 0L, ForgeUnitsCLR.SchemaFormat.PROPERTY_SET);
        return new ForgeParametersCLR.IntRange(
            grpcRange.HasMin, grpcRange.Min, grpcRange.HasMax, grpcRange.Max,
            ConvertToForgeSchemaFormat(grpcRange.SchemaFormat)
        );
    }

    private static ForgeParametersCLR.FloatRange ConvertToForgeFloatRange(FloatRange? grpcRange)
    {
        // With no range the default has hasMin true with minimum 0 and hasMax false; the maximum
        // argument is passed but the hasMax flag is false.
        if (grpcRange == null) return new ForgeParametersCLR.FloatRange(true, 0d, false, 9999d, ForgeUnitsCLR.SchemaFormat.PROPERTY_SET);
        return new ForgeParametersCLR.FloatRange(
            grpcRange.HasMin, grpcRange.Min, grpcRange.HasMax, grpcRange.Max,
            ConvertToForgeSchemaFormat(grpcRange.SchemaFormat)
        );
    }

    /// <summary>
    /// Converts applicable units in their given order; the storage unit is the explicit one if
    /// present, otherwise the first applicable unit. Example: no StorageUnit and units [A, B] gives
    /// storage A.
    /// </summary>
    private static ForgeParametersCLR.Measurable ConvertToForgeMeasurable(Measurable grpcMeasurable, UnitsEngine unitsEngine)
    {
        var applicableUnits = grpcMeasurable.ApplicableUnits
            .Select(u => ConvertToForgeUnit(u, unitsEngine))
            .ToList();

        // Neither source of a storage unit exists, so indexing applicableUnits[0] below would
        // fail; an explicit ArgumentException is thrown instead.
        if (grpcMeasurable.StorageUnit == null && applicableUnits.Count == 0)
        {
            throw new ArgumentException("Measurable must have a StorageUnit or at least one ApplicableUnit.");
        }

        var storageUnit = grpcMeasurable.StorageUnit != null
            ? ConvertToForgeUnit(grpcMeasurable.StorageUnit, unitsEngine)
            : applicableUnits[0];
        return new ForgeParametersCLR.Measurable(applicableUnits, storageUnit);
    }

    /// <summary>
    /// Not a pure conversion: it registers the unit's dimension in unitsEngine when missing, so it
    /// must only be called while _lock is held, as every caller here does.
    /// </summary>
    private static ForgeUnitsCLR.Unit ConvertToForgeUnit(Unit grpcUnit, UnitsEngine unitsEngine)
    {
        var schemaFormat = ConvertToForgeSchemaFormat(grpcUnit.SchemaFormat);
        // The dimension reuses the unit's schema format; if the dimension already exists, this new
        // instance is still used as the unit's component rather than the registered one.
        var dimension = new ForgeUnitsCLR.Dimension(grpcUnit.DimensionTypeId, schemaFormat);
        if (!unitsEngine.isRegistered(grpcUnit.DimensionTypeId))
            unitsEngine.registerDimension(dimension);

        return new ForgeUnitsCLR.Unit(
            grpcUnit.TypeId, grpcUnit.Name,
            ConvertToForgeUnitSystem(grpcUnit.UnitSystem),
            new PrimitiveUnitComponent(dimension),
            schemaFormat
        );
    }

    #endregion
}
