/*
 * Builds the grid view definition for a popup list opened from a module field. GetGridView takes
 * one of three sources: a built-in template, the popup COM component, or the source type the
 * caller supplies. ProcessGridView then completes the definition in place in a fixed order. It
 * expands column-mapping placeholders, lets a processor chosen by source type fill in the view,
 * and only afterwards reads ViewModule. It then builds the inactive and per-module application
 * filters, and finally turns ||n|| field references in the where clause into quoted column names.
 * The two static tables are shared by all instances and only read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MGCResManager;
using NAMMETADATALib;
using NAMPopup;
using SDE.Data;
using TrackIt.Core.BLL.Popups.GridViewProcessors;
using TrackIt.Core.DAL.BOM.Common.Grids;
using TrackIt.Core.DAL.BOM.Popups;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Popups
{
    /// <summary>
    /// Each instance works against the ApplicationContext passed to its constructor. That context
    /// supplies the COM connection, feature options, database metadata and the current group.
    /// </summary>
    public class Popups : Component
    {
        #region Fields

        /// <summary>
        /// Built-in view templates keyed by module sequence and field sequence. When a request
        /// matches both, GetGridView uses a clone of the template instead of asking the popup
        /// component.
        /// </summary>
        private static readonly IList<GridViewMapping> _gridViewMapping;

        /// <summary>
        /// Application filters keyed by view module sequence. Filter values may hold %m% and %g%
        /// placeholders, which UpdateGridViewFilters fills in on a cloned list per request.
        /// </summary>
        private static readonly IDictionary<int, List<GridViewFilter>> _moduleAppFilterMappings;
        
        #endregion

        /// <summary>
        ///     Patches the specific between module and field.
        /// </summary>
        private Dictionary<Tuple<int, int>, string> _moduleColumnMappings;

        /// <summary>
        /// Extra column mappings, keyed by (request module sequence, view sequence), that
        /// ProcessGridView appends to a view's own mappings. Values use the same comma-separated
        /// "a=b" form as GridView.columnMappings.
        /// </summary>
        private Dictionary<Tuple<int, int>, string> ModuleColumnMappings
        {
            get
            {
                // The table is built on the first read and kept for the life of the instance. The
                // (24, 41) entry therefore reflects the DueDateUseUrgency option as it stood at
                // that first read.
                if (_moduleColumnMappings == null)
                {
                    _moduleColumnMappings = new Dictionary<Tuple<int, int>, string>
                    {
                        // for service requests
                        [Tuple.Create(24, 10)] = "14=22,15=14,106=23",

                        // for service call
                        [Tuple.Create(24, 11)] = "14=8",

                        // for change management
                        [Tuple.Create(24, 5)] = "27=16",
                        [Tuple.Create(24, 21)] = "27=14",

                        [Tuple.Create(24, 41)] = ApplicationContext.FeatureManager.getOptionValue("DueDateUseUrgency") == "1" ? "27=8,98=35" : "106=51,105=59,98=58",

                        // for problems
                        [Tuple.Create(27, 10)] = "10=22,11=14,113=23",

                        // for problem calls
                        [Tuple.Create(27, 11)] = "10=8",

                        [Tuple.Create(27, 21)] = "29=14",

                        //for generic document
                        [Tuple.Create(48, 21)] = "12=14",

                        //for marketers document
                        [Tuple.Create(42, 21)] = "9=14"
                    };
                }

                // Later reads return the same dictionary, so the option check is not repeated.
                return _moduleColumnMappings;
            }
        }

        #region Constructors and Destructor

        /// <summary>
        /// Runs once per type, before first use, and fills both static tables.
        /// </summary>
        static Popups()
        {
            _gridViewMapping = new List<GridViewMapping>
            {
                new GridViewMapping(18, 14)
                {
                    // Templates are built without an ApplicationContext because none exists at
                    // static construction. GetGridView attaches the request's context to each
                    // clone.
                    GridView = new GridView(null)
                    {
                        viewSequence = -2,
                        viewFieldSequence = 2,
                        viewDisplayName = 3175,
                        columnMappings = "14=2",
                        layout = new GridViewLayout
                        {
                            columns = new List<GridViewColumn>
                            {
                                new GridViewColumn
                                {
                                    // The single listed column is also the sort field, ascending.
                                    field = 2
                                }
                            },
                            sorter = new GridViewSorter
                            {
                                field = 2,
                                direction = "asc"
                            }
                        }
                    }
                },
                new GridViewMapping(88, 21)
                {
                    GridView = new GridView(null)
                    {
                        viewSequence = -2,
                        viewFieldSequence = 2,
                        viewDisplayName = 3175,
                        columnMappings = "21=2",
                        layout = new GridViewLayout
                        {
                            columns = new List<GridViewColumn>
                            {
                                new GridViewColumn
                                {
                                    // Same shape as the previous template; only the mapping key
                                    // differs ("21=2" instead of "14=2").
                                    field = 2
                                }
                            },
                            sorter = new GridViewSorter
                            {
                                field = 2,
                                direction = "asc"
                            }
                        }
                    }
                },
                new GridViewMapping(24, 145)
                {
                    GridView = new GridView(null)
                    {
                        viewSequence = -51,
                        viewFieldSequence = 3,
                        viewDisplayName = 8718,
                        columnMappings = "%lf%=3",
                        layout = new GridViewLayout
                        {
                            columns = new List<GridViewColumn>
                            {
                                new GridViewColumn
                                {
                                    // In these templates "%lf%" stands for the linked field's
                                    // sequence. ProcessGridView substitutes it only when the
                                    // requested field is virtual.
                                    field = 3,
                                    width = 378
                                },
                                new GridViewColumn
                                {
                                    field = 4
                                }
                            },
                            sorter = new GridViewSorter
                            {
                                field = 9,
                                direction = "asc"
                            }
                        }
                    }
                },
                new GridViewMapping(27, 123)
                {
                    GridView = new GridView(null)
                    {
                        viewSequence = -51,
                        viewFieldSequence = 3,
                        viewDisplayName = 8718,
                        columnMappings = "%lf%=3",
                        layout = new GridViewLayout
                        {
                            columns = new List<GridViewColumn>
                            {
                                new GridViewColumn
                                {
                                    // Identical to the template above apart from the module and
                                    // field sequences it is keyed by.
                                    field = 3,
                                    width = 378
                                },
                                new GridViewColumn
                                {
                                    field = 4
                                }
                            },
                            sorter = new GridViewSorter
                            {
                                field = 9,
                                direction = "asc"
                            }
                        }
                    }
                },
                new GridViewMapping(-50, 1)
                {
                    GridView = new GridView(null)
                    {
                        viewSequence = -53,
                        viewFieldSequence = 3,
                        viewDisplayName = 8718,
                        columnMappings = "1=1,3=3,4=4,5=5,6=6,8=8",
                        layout = new GridViewLayout
                        {
                            columns = new List<GridViewColumn>
                            {
                                new GridViewColumn
                                {
                                    // This template has no sorter, and its mappings pair each
                                    // field with the same sequence.
                                    field = 3,
                                    width = 475
                                },
                                new GridViewColumn
                                {
                                    field = 4
                                },
                                new GridViewColumn
                                {
                                    field = 10
                                }
                            }
                        }
                    }
                },
                new GridViewMapping(-20, 1)
                {
                    GridView = new GridView(null)
                    {
                        viewSequence = -20,
                        viewFieldSequence = 2,
                        viewDisplayName = 3176,
                        columnMappings = "1=1,2=2,3=3,4=4,5=5,6=6,7=7,8=8,9=9,10=10,11=11,12=12,13=13,14=14",
                        layout = new GridViewLayout
                        {
                            columns = new List<int>
                            {
                                2, 4, 9, 3
                            }
                                .Select(i => new GridViewColumn
                                {
                                    field = i,
                                    width = i == 2 ? 475 : 0
                                })
                                .ToList()
                        }
                    }
                }
            };

            // Keys are view module sequences, compared with ViewModule.Sequence after the
            // processor has run, not with the request's module sequence.
            _moduleAppFilterMappings = new Dictionary<int, List<GridViewFilter>>
            {
                [18] = new List<GridViewFilter>
                        {
                            new GridViewFilter
                            {
                                // With the In operator the value is a comma-separated list, here
                                // matching either 2 or 3.
                                field = 1,
                                value = "2,3",
                                @operator = GridViewFilterOperator.In
                            }
                        },
                [-51] = new List<GridViewFilter>
                        {
                            new GridViewFilter
                            {
                                // "%m%" becomes the sequence of gridViewParams.Module, the
                                // requesting module, not the view module.
                                field = 5,
                                value = "%m%",
                                @operator = GridViewFilterOperator.Equals
                            },
                                new GridViewFilter
                                {
                                    filters = new List<GridViewFilter>
                                    {
                                        new GridViewFilter
                                        {
                                            // A grouped pair of conditions in which the first is
                                            // marked Or. The second condition's "%g%" becomes the
                                            // current group's sequence.
                                            field = 7,
                                            value = "1",
                                            @operator = GridViewFilterOperator.Equals,
                                            logicalOperator = GridViewFilterLogicalOperator.Or
                                        },
                                        new GridViewFilter
                                        {
                                            field = 11,
                                            value = "%g%",
                                            @operator = GridViewFilterOperator.Equals
                                        }
                                    }
                                }
                        }
            };
        }

        /// <summary>
        /// Only passes the context on to the base Component.
        /// </summary>
        public Popups(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Returns a fully processed view for the requested module and field. Without a SourceType
        /// it uses a matching built-in template, or else asks the popup component. With a
        /// SourceType it builds a bare view whose view sequence is the requested ModuleSequence.
        /// </summary>
        public GridView GetGridView(GridViewParams gridViewParams)
        {
            GridView gridView = null;
            if (!gridViewParams.SourceType.HasValue)
            {
                // Both sequences must match; the first matching template wins.
                var mapping = _gridViewMapping.FirstOrDefault(
                    m => m.ModuleSequence == gridViewParams.ModuleSequence && m.FieldSequence == gridViewParams.FieldSequence);
                if (mapping == null)
                {
                    // The out values start as empty strings in object variables because the COM
                    // method takes them by ref. If they come back empty or non-numeric, int.Parse
                    // throws FormatException.
                    ComObjectWrapper.Do<MPopupClass>(namPopup =>
                    {
                        object viewSequence = string.Empty;
                        object viewFieldSequence = string.Empty;
                        object viewDisplayableName = string.Empty;
                        object columnMappings = string.Empty;

                        // Note the ref order: viewFieldSequence is passed before viewSequence.
                        namPopup.GetPopUpDetails(ApplicationContext.MerlinConnection,
                            gridViewParams.ModuleSequence.ToString(), gridViewParams.FieldSequence.ToString(),
                            ref viewFieldSequence, ref viewSequence,
                            ref viewDisplayableName, ref columnMappings);

                        // Views from the popup component are always treated as the Tab source
                        // type.
                        gridView = new GridView(ApplicationContext)
                        {
                            viewSequence = int.Parse(viewSequence.ToString()),
                            viewFieldSequence = int.Parse(viewFieldSequence.ToString()),
                            SourceType = GridViewSourceType.Tab,
                            columnMappings = columnMappings.ToString()
                        };
                    });
                    
                }

                else
                {
                    // Cloning keeps the per-request changes to context, source type, mappings and
                    // filters out of the shared static template.
                    gridView = mapping.GridView.Clone();
                    gridView.ApplicationContext = ApplicationContext;
                    gridView.SourceType = GridViewSourceType.Module;
                }
            }
            else
            {
                // columnMappings is not set here, and ProcessGridView rewrites mappings only when
                // it is not null.
                gridView = new GridView(ApplicationContext)
                {
                    SourceType = gridViewParams.SourceType.Value,
                    viewSequence = gridViewParams.ModuleSequence
                };
            }

            // ProcessGridView mutates gridView and may also rewrite gridViewParams.WhereClause.
            ProcessGridView(gridViewParams, gridView);
            return gridView;
        }

        /// <summary>
        /// Delegates to a new PopupSubQueryHelper on each call. The ref arguments are passed
        /// straight through, so the caller sees any values the helper writes to them.
        /// </summary>
        public  string FetchSubQueryColListData(int subQryViewName, int subQrySeqCol,ref string subQryWhereCol,ref string subQryWhereColVal,string subQryFunctionCall)
        {
            var popupSubQueryHelper = new PopupSubQueryHelper(ApplicationContext);

            return popupSubQueryHelper.FetchPopupColListData(subQryViewName, subQrySeqCol,ref subQryWhereCol,ref subQryWhereColVal,subQryFunctionCall);
        }

        #endregion

        #region Non-Public

        /// <summary>
        /// The steps run in this order: complete the mappings, run the source-type processor, read
        /// ViewModule, build the app filters, then translate the where clause.
        /// </summary>
        private void ProcessGridView(GridViewParams gridViewParams, GridView gridView)
        {
            var module = gridViewParams.Module;

            if (gridView.columnMappings != null)
            {
                // Tuple keys compare by value. A missing key yields the default pair, whose Value
                // is null, so nothing is appended. Example: mappings "1=1" for request module 27
                // and view 11 become "1=1,10=8".
                var mapping = ModuleColumnMappings.FirstOrDefault(pair => Equals(pair.Key, Tuple.Create(gridViewParams.ModuleSequence, gridView.viewSequence))).Value;
                if (!string.IsNullOrEmpty(mapping))
                {
                    gridView.columnMappings = string.Join(",", gridView.columnMappings, mapping);
                }

                // Example: for requested field 7, "%f%=3" becomes "7=3".
                gridView.columnMappings = gridView.columnMappings.Replace("%f%", gridViewParams.FieldSequence.ToString());

                // For a non-virtual field, "%lf%" stays in the mappings unchanged.
                if (gridView.columnMappings.Contains("%lf%"))
                {
                    var field = module.Fields.GetFieldBySequence(gridViewParams.FieldSequence);
                    if (field.IsVirtual)
                    {
                        gridView.columnMappings = gridView.columnMappings.Replace("%lf%", field.LinkField.Sequence.ToString());
                    }
                }
            }

            // An unknown source type throws ArgumentOutOfRangeException from GetGridViewProcessor.
            GetGridViewProcessor(gridView.SourceType).Process(gridViewParams, gridView);

            // A fresh list that replaces any appFilters the layout already had.
            var filters = new List<GridViewFilter>();
            var viewModule = gridView.ViewModule;

            //The module sequence of "Task list" is -51 as an extended module.


            var inActiveFieldName = viewModule.Sequence == -51 ? "INACTIVE" : "_INACTIVE_:";

            // When inactive records are hidden and the view module has the inactive field, an
            // equals-"0" filter is added. The field's sequence is also recorded in the layout. The
            // base name used is "INACTIVE" for module -51 and "_INACTIVE_:" otherwise.
            if (!gridViewParams.ShowInActive)
            {
                var inActiveField = viewModule.Fields.GetFieldByBaseName(inActiveFieldName);
                if (inActiveField != null)
                {
                    gridView.layout.inActiveFieldSequence = inActiveField.Sequence;

                    filters.Add(new GridViewFilter
                    {
                        field = inActiveField.Sequence,
                        value = "0",
                        @operator = GridViewFilterOperator.Equals
                    });
                }
            }

            // Module application filters follow the inactive filter in the final list.
            if (_moduleAppFilterMappings.ContainsKey(viewModule.Sequence))
            {
                // Placeholder replacement runs on the result of Clone(), not on the static list
                // itself.
                var moduleAppFilters = _moduleAppFilterMappings[viewModule.Sequence].Clone().ToList();
                UpdateGridViewFilters(moduleAppFilters, module);
                filters.AddRange(moduleAppFilters);
            }

            // Assigning here means the final list is exactly the inactive filter plus the module
            // filters.
            gridView.layout.appFilters = filters;
            // This sentinel value is swapped for a clause built from the database. That has to
            // happen before GetGridViewWhereClause, which then turns its ||1|| and ||59||
            // references into field names.
            if (gridViewParams.WhereClause == "GETEXCEPTPURCHASEORDERSEQUENCE")
            {
                gridViewParams.WhereClause = GetExceptPurchaseOrderSequence();
            }
            gridView.sqlFilters = GetGridViewWhereClause(gridViewParams, gridView);
        }

        /// <summary>
        /// Reads the distinct SEQ_PO values and returns a clause excluding them, still in ||n||
        /// form. Example: values 5, NULL and 9 give "||1|| NOT IN (5,9) AND ||59||='O'"; the NULL
        /// is skipped because DBNull converts to "".
        /// </summary>
        private string GetExceptPurchaseOrderSequence()
        {
            string strSQL = "Select distinct \"SEQ_PO\" FROM \"_SMDBA_\".\"_TELMASTE_\"";
            StringBuilder strSeqs = new StringBuilder();
            SDEDBType dbType;
            // The database type is parsed from the name of the metadata's DBType value.
            Enum.TryParse<SDEDBType>(ApplicationContext.MetaData.DBType.ToString(), out dbType);
            // Connects with the system username and password from MerlinConnection, using the
            // metadata's data source and catalog.
            using (IDbConnection connection = DBManager.CreateConnection(dbType, string.Empty,
                   ApplicationContext.MetaData.DataSource, ApplicationContext.MetaData.Catalog,
                   ApplicationContext.MerlinConnection.SysUsername, ApplicationContext.MerlinConnection.SysPassword))
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    connection.Open();
                    command.CommandText = strSQL;
                    command.CommandType = CommandType.Text;
                    using (IDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            if (dataReader.GetValue(0).ToString() != "")
                            {
                                strSeqs.Append(dataReader.GetValue(0).ToString()).Append(",");
                            }
                        }
                        if (strSeqs.Length > 0)
                        {
                            // Drops the trailing comma left by the append loop.
                            strSeqs.Length--;
                        }
                    }
                }
            }

            // With no values there is nothing to exclude, so only the status condition is
            // returned.
            if (!String.IsNullOrEmpty(strSeqs.ToString()))
            {
                return "||1|| NOT IN (" + strSeqs.ToString() + ") AND ||59||='O'";
            }
            else
            {
                return "||59||='O'";
            }
        }

        /// <summary>
        /// A null or empty where clause is returned unchanged. Otherwise each ||...|| span is
        /// matched lazily, so "||1|| = ||2||" yields two references. A numeric reference becomes
        /// the quoted name of that field in the view module. Any other text is quoted as written.
        /// </summary>
        private static string GetGridViewWhereClause(GridViewParams gridViewParams, GridView gridView)
        {
            var whereClause = gridViewParams.WhereClause;
            if (!string.IsNullOrEmpty(whereClause))
            {
                var module = gridView.ViewModule;
                var regex = new Regex(@"\|\|(.*?)\|\|");
                return regex.Replace(whereClause, match =>
                {
                    var groupFieldReference = match.Groups[1].Value;
                    int fieldSequence;
                    if (int.TryParse(groupFieldReference, out fieldSequence))
                    {
                        var field = module.Fields.GetFieldBySequence(fieldSequence);
                        if (field == null)
                        {
                            // A numeric reference to a field missing from the view module aborts
                            // the whole request.
                            throw new Exception($"Field '{groupFieldReference}' coudn't be find in module '{module.name}' for WhereClause '{whereClause}'");
                        }

                        return $"\"{field.name}\"";
                    }

                    return $"\"{groupFieldReference}\"";
                });
            }

            return whereClause;
        }

        /// <summary>
        /// Walks the filters recursively. A filter with child filters only has its children
        /// updated; its own value is left as is.
        /// </summary>
        private void UpdateGridViewFilters(List<GridViewFilter> filters, IMModule module)
        {
            filters.ForEach(filter =>
            {
                if (filter.filters != null)
                {
                    UpdateGridViewFilters(filter.filters, module);
                    return;
                }

                // Example: for module 24 and current group 3, "%m%" becomes "24" and "%g%" becomes
                // "3".
                filter.value = filter.value
                    .Replace("%m%", module.Sequence.ToString())
                    .Replace("%g%", ApplicationContext.CurrentGroup.Sequence.ToString());
            });
        }

        /// <summary>
        /// A new processor is created on every call, bound to this instance's context.
        /// </summary>
        private IGridViewProcessor GetGridViewProcessor(GridViewSourceType sourceType)
        {
            IGridViewProcessor processor;
            switch (sourceType)
            {
                case GridViewSourceType.Module:
                    processor = new ModuleGridViewProcessor(ApplicationContext);
                    break;
                case GridViewSourceType.Tab:
                    processor = new TabGridViewProcessor(ApplicationContext);
                    break;
                case GridViewSourceType.FormTab:
                    processor = new FormTabGridViewProcessor(ApplicationContext);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sourceType), sourceType, null);
            }

            return processor;
        }

        #endregion

        #endregion
    }
}
