/*
 * Reads knowledge-base solutions for search and self-service. For a full-text search,
 * GetSoltuionIds turns the user's text into a CONTAINSTABLE pattern with SeprateInput and
 * GetSearchPattern, runs it, and joins the ranked IDs into a comma list. GetFilter then wraps that
 * list, or a topic, in an AND chain with privacy and inactive conditions plus an ORDER BY, and
 * DataAccess loads the matching objects. Browsing by topic uses the same filter in a direct SQL
 * query on the current group's SOLUTION view. Other methods fetch single solutions, list topics
 * that have public solutions, and save a requestor's rating and comment. Every column name comes
 * from metadata by field identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using NAMDATALib;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.BOM.Solutions;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Solutions
{
    public class Solutions : Component
    {
        public Solutions(ApplicationContext applicationContext) : base(applicationContext) { }

        public List<Solution> GetSolutions(string searchPattern, bool searchAllWords, int pageSize, string sortField, bool? isPrivate = false, bool? inActive = false)
        {
            // pageSize limits how many top-ranked full-text hits are kept. The final order comes
            // from sortField through GetFilter, not from rank.
            string solutionids = GetSoltuionIds(searchPattern, searchAllWords, pageSize);
            // An empty ID list, from a blank search or one with no hits, returns null instead of
            // running a query.
            if (solutionids.Length > 0)
            {
                var filter = GetFilter(sortField, solutionids, "", isPrivate, inActive);
                return (List<Solution>)DataAccess.RetrieveObjects<Solution>(filter);
            }
            return null;
        }

        public List<DataObject> GetSolutionObjects(string searchPattern, bool searchAllWords, int pageSize, string sortField, bool? isPrivate = false, bool? inActive = false)
        {
            string solutionids = GetSoltuionIds(searchPattern, searchAllWords, pageSize);
            if (solutionids.Length > 0)
            {
                var filter = GetFilter(sortField, solutionids, "", isPrivate, inActive);
                return DataAccess.RetrieveObjects(Solution.ModuleSequence, null, filter);
            }
            return null;
        }

        public List<Solution> GetSolutionsByTopic(string topicId, string sortField)
        {
            // The topic takes the place of the ID list, and the fixed false values limit results
            // to solutions that are not private and not inactive.
            var filter = GetFilter(sortField, string.Empty, topicId, false, false);
            return GetSolutionsByTopic(filter);
        }

        public Solution GetSolutionByIDforSelfService(int id)
        {
            var fieldSolutionIsPrivate = GetModuleField<Solution>((int)SolutionFieldIdentifier.IS_PRIVATE).name;
            var fieldSolutionInActive = GetModuleField<Solution>((int)SolutionFieldIdentifier._INACTIVE_).name;
            var fieldSolutionID = GetModuleField<Solution>((int)SolutionFieldIdentifier.SOLUTION_ID).name;
            // The nested AndFilterFormat calls need no parentheses because every condition is
            // ANDed. For id 42 the filter reads "<private>" = 0 AND "<inactive>" = 0 AND "<id>" =
            // 42, with the real field names from metadata.
            var filter = string.Format(AndFilterFormat, string.Format(MatchFilterFormat, fieldSolutionIsPrivate, 0), string.Format(AndFilterFormat, string.Format(MatchFilterFormat, fieldSolutionInActive, 0), string.Format(MatchFilterFormat, fieldSolutionID, id)));
            return DataAccess.RetrieveObject<Solution>(filter);
        }

        /// <summary>
        /// Basic method to get the Solution Object By ID without any filter
        /// </summary>
        /// <param name="solutionId"></param>
        /// <returns></returns>
        public Solution GetSolutionById(int solutionId, TrackIt.Core.DAL.DataAccess.DataAccess.RetrieveContext retrieveContext=null)
        {
            // No privacy or inactive conditions are added, and retrieveContext is passed through
            // unchanged.
            var fieldSoltuionID = GetModuleField<Solution>((int)SolutionFieldIdentifier.SOLUTION_ID).name;
            var filter = string.Format(MatchFilterFormat, fieldSoltuionID, solutionId);
            return DataAccess.RetrieveObject<Solution>(filter, retrieveContext);
        }

        public IList<SolutionTopic> GetTopicWithPublicSolutions()
        {
            var solutionTopic = new List<SolutionTopic>();
            // Lists active topics that have at least one active solution with ISPRIVATE = 0. Topic
            // names are HTML-encoded as they are read.
            DataAccess.ExecuteSqlQuery("select SEQUENCE,NAME from _SMDBA_._TOPIC_ where SEQUENCE In (select distinct SEQ_TOPIC  from _SMDBA_._SOLUTION_ where ISPRIVATE = 0 and [_INACTIVE_:] = 0) and [_INACTIVE_:] = 0", reader =>
            {
                solutionTopic.Add(new SolutionTopic((int)reader[0], HttpUtility.HtmlEncode(Convert.ToString(reader[1]))));
                return false;
            }, false);
            return solutionTopic;
        }

        public SolutionDetail PresistComment(SolutionDetail solutionDetail, MData vParams = null, MData vOptions = null)
        {
            // Reuses the existing record for this solution and requestor when one exists,
            // overwriting its rating and comment. That keeps one detail record per pair, and the
            // passed object is saved only when none is found.
            var saveObject = GetSolutionDetailBySolutionAndUser(solutionDetail.SolutionId, solutionDetail.RequestorId) ?? solutionDetail;
            saveObject.Rating = solutionDetail.Rating;      //update the rating, if given anew.
            saveObject.Comment = solutionDetail.Comment;    //update the comment.
            return DataAccess.PersistObject(saveObject, vParams, vOptions);
        }
        /// <summary>
        /// Basic method to get the SolutionDetail by Solution ID and Requestor Id without any filter
        /// </summary>
        /// <param name="solutionId"></param>
        /// <returns></returns>
        public SolutionDetail GetSolutionDetailBySolutionAndUser(int solutionId, int requestorId)
        {
            var fieldRequestorID = GetModuleField<SolutionDetail>((int)SolutionDetailFieldIdentifier.REQUESTOR_ID).name;
            var fieldSoltuionID = GetModuleField<SolutionDetail>((int)SolutionDetailFieldIdentifier.SOLUTION_ID).name;
            // Matches on requestor and solution together.
            var filter = string.Format(AndFilterFormat, string.Format(MatchFilterFormat, fieldRequestorID, requestorId), string.Format(MatchFilterFormat, fieldSoltuionID, solutionId));
            return DataAccess.RetrieveObject<SolutionDetail>(filter);
        }
        private string GetFilter(string sortField, string idlist, string topicId = "", bool? isPrivate = false, bool? inActive = false)
        {
            var fieldSeqTopic = GetModuleField<Solution>((int)SolutionFieldIdentifier.SOLUTION_SEQ_TOPIC).name;
            var fieldInActive = GetModuleField<Solution>((int)SolutionFieldIdentifier._INACTIVE_).name;
            var fieldIsPrivate = GetModuleField<Solution>((int)SolutionFieldIdentifier.IS_PRIVATE).name;
            var fieldSoltuionID = GetModuleField<Solution>((int)SolutionFieldIdentifier.SOLUTION_ID).name;
            var fieldSolutionLastModified = GetModuleField<Solution>((int)SolutionFieldIdentifier.LAST_MODIFIED).name;
            var fieldSolutionRating = GetModuleField<Solution>((int)SolutionFieldIdentifier.RATING).name;
            var fieldSolutionCommentCount = GetModuleField<Solution>((int)SolutionFieldIdentifier.SOLUTION_COMMENT_COUNT).name;


            // Contains is case-sensitive while Compare ignores case, so either test can select the
            // rating order. Each choice sorts by two columns, both descending: rating then
            // last-modified, comment count then last-modified, or, by default, last-modified then
            // rating.
            if (sortField.Contains(fieldSolutionRating) || string.Compare(sortField, fieldSolutionRating, StringComparison.OrdinalIgnoreCase) == 0)
                sortField = string.Format("\"{0}\" {2} , \"{1}\" {2}", fieldSolutionRating, fieldSolutionLastModified, Descending);
            else if (sortField.Contains(fieldSolutionCommentCount) || string.Compare(sortField, fieldSolutionCommentCount, StringComparison.OrdinalIgnoreCase) == 0)
                sortField = string.Format("\"{0}\" {2} , \"{1}\" {2}", fieldSolutionCommentCount, fieldSolutionLastModified, Descending);
            else
                sortField = string.Format("\"{0}\" {2} , \"{1}\" {2}", fieldSolutionLastModified, fieldSolutionRating, Descending);
            // The list always starts with one condition, so the Aggregate below never sees an
            // empty sequence. With no topic the ID list becomes an IN condition; otherwise the
            // topic sequence is matched.
            var lstFilters = new List<string> { string.IsNullOrEmpty(topicId)? string.Format(InFilterFormat, fieldSoltuionID, idlist): string.Format(MatchFilterFormat, fieldSeqTopic, StringHelper.GetSafeString(topicId)) };

            // A null flag leaves that condition out. True becomes 1 and false becomes 0.
            if (isPrivate.HasValue)
                lstFilters.Add(string.Format(MatchFilterFormat, fieldIsPrivate, Convert.ToInt32(isPrivate.Value)));
            if (inActive.HasValue)
                lstFilters.Add(string.Format(MatchFilterFormat, fieldInActive, Convert.ToInt32(inActive.Value)));

            // Joins the conditions with AND and appends the order. For ids "7,3" with both flags
            // false, this gives "<id>" IN (7,3) AND "<private>" = 0 AND "<inactive>" = 0 ORDER BY
            // followed by the sort columns.
            return $"{( lstFilters.Aggregate((current, next) => string.Format(AndFilterFormat, current, next)))} {OrderBy} {sortField}";
        }

        private static string TrimAnswer(string answer)
        {
            // Strips HTML first, so the 300-character cut applies to plain text.
            string unHtmlString = answer.StripHtml();
            if (unHtmlString.Length <= 300)
                return unHtmlString;
            return unHtmlString.Substring(0, 300);
        }

        private string GetSoltuionIds(string search, bool searchAllWords, int pageSize)
        {
            // A blank search has no terms, and an empty full-text predicate is an error, so
            // nothing is searched and nothing matches.
            string pattern = GetSearchPattern(search, searchAllWords);
            if (pattern.Length == 0)
                return string.Empty;

            // CONTAINSTABLE searches every full-text indexed column (*) and keeps the top pageSize
            // rows by rank. The join maps each hit key back to its Solution ID, in descending rank
            // order.
            var sql = "SELECT FT_TBL.[Solution ID] FROM _SMDBA_.Solutions AS FT_TBL INNER JOIN CONTAINSTABLE(" + 
                        "_SMDBA_.Solutions, *, " + 
                        StringHelper.GetSafeString(pattern) + "," +
                        pageSize + ") AS KEY_TBL" + 
                        " ON FT_TBL.[Solution ID] = KEY_TBL.[KEY] ORDER BY RANK DESC";
            var result = new List<int>();
            DataAccess.ExecuteSqlQuery(ApplicationContext, sql, reader =>
            {
                result.Add(Convert.ToInt32(reader[0]));
                return false;
            });
            return GetSequences(result);
        }

        private string GetSearchPattern(string search, bool searchAllWords)
        {
            string[] words = SeprateInput(search);

            StringBuilder strbuilder = new StringBuilder();
            // Each non-blank word or phrase is quoted and followed by "& " for all-words or "| "
            // for any-word searches.
            foreach (string w in words)
                if (w.Trim() != string.Empty)
                    if (searchAllWords)
                        strbuilder.Append("\"" + w.Trim() + "\" & ");
                    else
                        strbuilder.Append("\"" + w.Trim() + "\" | ");

            if (strbuilder.Length > 0)
                return strbuilder.ToString().Substring(0, strbuilder.Length - 2);
            else
                return string.Empty;
        }

        private static string[] SeprateInput(string search)
        {
            string text;
            List<string> ls = new List<string>();
            int indexOfQoute, indexOfCloseQoute;
            // Quoted phrases are pulled out first. Each pass removes the first quoted span, and
            // Replace removes every identical copy of it. A quote with no closing match causes all
            // remaining quotes to be removed, which ends the loop.
            while (search.IndexOf('"') >= 0)
            {
                indexOfQoute = search.IndexOf('"');
                indexOfCloseQoute = search.IndexOf('"', indexOfQoute + 1);
                // The closing index is -1 when no second quote exists; otherwise it is always
                // greater than the opening index.
                if (indexOfCloseQoute > 0)
                {
                    text = search.Substring(indexOfQoute, indexOfCloseQoute - indexOfQoute + 1);
                    search = search.Replace(text, "");
                    text = text.Replace("\"", "");
                }
                else
                {
                    text = string.Empty;
                    search = search.Replace("\"", "");
                }
                if (!string.IsNullOrEmpty(text.Trim()))
                    ls.Add(text);
            }

            // Splitting on single spaces leaves empty entries where spaces repeat;
            // GetSearchPattern skips them. For example, printer "paper jam" tray gives paper jam,
            // printer, an empty entry, and tray.
            var words1 = search.Split(' ');
            ls.AddRange(words1);

            return ls.ToArray();
        }

        /// <summary>
        /// Joins the IDs with commas and returns an empty string for an empty list; for example,
        /// [12, 5] becomes "12,5".
        /// </summary>
        private static string GetSequences(List<int> result)
        {
            StringBuilder strbuilder = new StringBuilder();
            foreach (int i in result)
                strbuilder.Append(i + ",");

            if (strbuilder.Length > 0)
                return strbuilder.ToString().Substring(0, strbuilder.Length - 1);
            else
                return string.Empty;
        }

        /// <summary>
        /// To get all the solutions for the given topic
        /// </summary>
        /// <param name="filter"></param>
        private List<Solution> GetSolutionsByTopic(string filter)
        {
            List<Solution> solutionList = new List<Solution>();
            // The filter from GetFilter already ends in ORDER BY, so it fills both the WHERE
            // condition and the sort. TOP 100 caps the rows, and the reader reads columns by
            // position, so the select list order must match the indices below.
            DataAccess.ExecuteSqlQuery(string.Format("select TOP 100 [Solution ID], [LastModified], [LastUser], [Summary], [Seq_Topic], [Topic], [InActive], [Display in Self Service], [Rating], [Comment Count], [Relevance Count] from \"{0}\".\"SOLUTION\" where {1}", ApplicationContext.CurrentGroup.name, filter), reader =>
            {
                var solution = new Solution()
                {
                    Sequence = Convert.ToInt32(reader[0]),
                    LastModified = Convert.ToDateTime(reader[1]),
                    LastModifiedBy = Convert.ToString(reader[2]),
                    Summary = Convert.ToString(reader[3]),
                    TopicSequence = Convert.ToInt32(reader[4]),
                    CategoryName = Convert.ToString(reader[5]),
                    InActive = Convert.ToBoolean(reader[6]),
                    IsPrivate = !Convert.ToBoolean(reader[7]),
                    Rating = Convert.ToInt32(reader[8]),
                    CommentCount = Convert.ToDouble(Convert.ToString(reader[9])),
                    RelevanceCount = Convert.ToInt32(reader[10]),
                };
                solutionList.Add(solution);
                return false;
            });
            return solutionList;
        }
    }
}
