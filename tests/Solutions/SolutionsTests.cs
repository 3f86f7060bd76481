/*
 * Exercises the solutions knowledge base against a seeded database: each test opens a TestDatabase
 * with the Seed topics, solutions and rating rows, logs in, and queries through
 * BLL.Solutions.Solutions. Search checks cover all-word and any-word matching, quoted phrases, the
 * private and inactive filters, ranking, sort orders and page size. Other tests cover listing by
 * topic, fetching by id with and without the self-service filter, and the topics that hold public
 * solutions. The last test covers saving one rating and comment per requester, and how these feed
 * a solution's average rating and comment count.
 */
using System.Linq;
using TrackIt.Core.DAL.BOM.Solutions;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Solutions
{
    public class SolutionsTests
    {
        /// <summary>
        /// Topics 1-4 (3 named A&amp;B, 4 inactive); solutions 1, 2, 5 public and rated 4, 2, 3 with
        /// 0, 2, 1 comments and modified in January, February, March; 3 private and 4 inactive
        /// (both about the printer paper jam); 6 in topic 3, 7 in the inactive topic 4, 8 private
        /// in topic 2.
        /// </summary>
        private const string Seed =
            "INSERT INTO _TOPIC_ (SEQUENCE, NAME, \"_INACTIVE_:\") VALUES (1, 'Printers', 0), (2, 'Network', 0), (3, 'A&B', 0), (4, 'Old', 1);" +
            "INSERT INTO _SOLUTION_ (SEQUENCE, SUMMARY, ANSWER, SEQ_TOPIC, ISPRIVATE, \"_INACTIVE_:\", LASTMODIFIED, LASTUSER) VALUES " +
            "(1, 'Printer paper jam', 'Open the tray and clear the <b>paper jam</b>.', 1, 0, 0, '2024-01-01 00:00:00.000', 'ADMIN')," +
            "(2, 'Printer offline', 'Restart the spooler.', 1, 0, 0, '2024-02-01 00:00:00.000', 'ADMIN')," +
            "(3, 'Copier', 'The printer paper jam guide applies.', 1, 1, 0, '2024-01-05 00:00:00.000', 'ADMIN')," +
            "(4, 'Old printer paper jam', 'Kick it.', 1, 0, 1, '2024-01-06 00:00:00.000', 'ADMIN')," +
            "(5, 'VPN drops', 'Renew the certificate.', 2, 0, 0, '2024-03-01 00:00:00.000', 'ADMIN')," +
            "(6, 'Wi-Fi', 'Forget the network.', 3, 0, 0, '2024-01-01 00:00:00.000', 'ADMIN')," +
            "(7, 'Modem', 'Reset it.', 4, 0, 0, '2024-01-01 00:00:00.000', 'ADMIN')," +
            "(8, 'VPN secret', 'Ask the admin.', 2, 1, 0, '2024-01-01 00:00:00.000', 'ADMIN');" +
            "INSERT INTO _SOLUTIONDET_ (SEQUENCE, SEQ_SOLUTION, SEQ_REQUESTOR, RATING, COMMENTS) VALUES " +
            "(1, 1, 10, 4, NULL), (2, 2, 10, 2, 'meh'), (3, 2, 11, 2, 'slow'), (4, 5, 10, 3, 'ok');";

        [Fact]
        public void SearchFindsAllOrAnyWordsAndPhrases()
        {
            using (var db = new TestDatabase(Seed))
            using (var solutions = new BLL.Solutions.Solutions(db.Login()))
            {
                // "paper jam" & "printer": public and active only by default, every state when asked.
                Assert.Equal(new[] { 1 }, solutions.GetSolutions("printer \"paper jam\"", true, 10, "Rating").Select(s => s.Id));
                // The last two arguments filter private and inactive: true, null keeps only
                // private matches (3), null, true only inactive ones (4), and null, null drops
                // both filters, so all three of 1, 3 and 4 match.
                Assert.Equal(new[] { 3, 4 }, solutions.GetSolutions("printer \"paper jam\"", true, 10, "Rating", true, null).Concat(
                    solutions.GetSolutions("printer \"paper jam\"", true, 10, "Rating", null, true)).Select(s => s.Id));
                Assert.Equal(3, solutions.GetSolutions("printer \"paper jam\"", true, 10, "Rating", null, null).Count);

                // Any word, in each sort order (always descending).
                Assert.Equal(new[] { 1, 5, 2 }, solutions.GetSolutions("printer vpn", false, 10, "Rating").Select(s => s.Id));
                Assert.Equal(new[] { 2, 5, 1 }, solutions.GetSolutions("printer vpn", false, 10, "CommentCount").Select(s => s.Id));
                Assert.Equal(new[] { 5, 2, 1 }, solutions.GetSolutions("printer vpn", false, 10, "").Select(s => s.Id));

                // Matching ignores case, so vpn finds VPN drops while private 8 stays out; its
                // rating is the average of its one row, 3, and the comment count comes back as a
                // double.
                var first = solutions.GetSolutions("vpn", false, 10, "Rating").Single();
                Assert.Equal(new object[] { "VPN drops", 2, "Network", 3, 1.0 }, new object[] { first.Summary, first.TopicSequence, first.CategoryName, first.Rating, first.CommentCount });
                // GetSolutionObjects returns the same matches as rows keyed by column name.
                Assert.Equal("VPN drops", solutions.GetSolutionObjects("vpn", false, 10, "Rating").Single()["SUMMARY"]);

                // No match gives null rather than an empty list; with all words required, one
                // unknown word is enough, and a blank search also gives null.
                Assert.Null(solutions.GetSolutions("scanner", true, 10, "Rating"));
                Assert.Null(solutions.GetSolutionObjects("printer scanner", true, 10, "Rating"));
                Assert.Null(solutions.GetSolutions("  ", false, 10, "Rating"));
            }
        }

        [Fact]
        public void SearchKeepsThePageSizeBestRankFirst()
        {
            using (var db = new TestDatabase(Seed))
            using (var solutions = new BLL.Solutions.Solutions(db.Login()))
            {
                // Solution 1 says "jam" twice, 3 and 4 once: the best ranked come back, as many as asked.
                Assert.Equal(new[] { 1 }, solutions.GetSolutions("jam", false, 1, "Rating", null, null).Select(s => s.Id));
                Assert.Equal(2, solutions.GetSolutions("jam", false, 2, "Rating", null, null).Count);
            }
        }

        [Fact]
        public void SolutionsOfATopic()
        {
            // Adds 101 bulk solutions, sequences 100 to 200, to topic 3 so that the topic listing
            // can be seen stopping at 100.
            var many = string.Concat(Enumerable.Range(100, 101).Select(i => $"INSERT INTO _SOLUTION_ (SEQUENCE, SUMMARY, SEQ_TOPIC, LASTMODIFIED) VALUES ({i}, 'Bulk', 3, '2023-01-01 00:00:00.000');"));
            using (var db = new TestDatabase(Seed + many))
            using (var solutions = new BLL.Solutions.Solutions(db.Login()))
            {
                // The topic id is passed as a string; topic 2 holds 5 and the private 8, and only
                // 5 comes back, with rating 3, one comment and relevance 0.
                var network = solutions.GetSolutionsByTopic("2", "Rating");
                var vpn = network.Single();
                Assert.Equal(new object[] { 5, "VPN drops", "ADMIN", 2, "Network", false, false, 3, 1.0, 0 },
                    new object[] { vpn.Sequence, vpn.Summary, vpn.LastModifiedBy, vpn.TopicSequence, vpn.CategoryName, vpn.InActive, vpn.IsPrivate, vpn.Rating, vpn.CommentCount, vpn.RelevanceCount });
                Assert.Equal(new System.DateTime(2024, 3, 1), vpn.LastModified);

                // Topic 1 lists only public active 1 and 2: by rating, 1 (4) comes before 2 (2);
                // by comment count, 2 (two) comes before 1 (none).
                Assert.Equal(new[] { 1, 2 }, solutions.GetSolutionsByTopic("1", "Rating").Select(s => s.Sequence));
                Assert.Equal(new[] { 2, 1 }, solutions.GetSolutionsByTopic("1", "CommentCount").Select(s => s.Sequence));
                // Topic 3 now holds 102 solutions, 6 plus the bulk rows, but at most 100 are
                // returned.
                Assert.Equal(100, solutions.GetSolutionsByTopic("3", "Rating").Count);
            }
        }

        [Fact]
        public void SolutionById()
        {
            using (var db = new TestDatabase(Seed))
            using (var solutions = new BLL.Solutions.Solutions(db.Login()))
            {
                // GetSolutionById returns private solutions too, while the self-service lookup
                // gives null for private 3 and inactive 4 but returns public active 2; an unknown
                // id gives null.
                Assert.Equal("Copier", solutions.GetSolutionById(3).Summary);
                Assert.True(solutions.GetSolutionById(3).IsPrivate);
                Assert.Null(solutions.GetSolutionByIDforSelfService(3));
                Assert.Null(solutions.GetSolutionByIDforSelfService(4));
                Assert.Equal("Printer offline", solutions.GetSolutionByIDforSelfService(2).Summary);
                Assert.Null(solutions.GetSolutionById(99));
            }
        }

        [Fact]
        public void TopicsWithPublicSolutions()
        {
            using (var db = new TestDatabase(Seed))
            using (var solutions = new BLL.Solutions.Solutions(db.Login()))
            {
                // Topic 4 is absent, names come back HTML-encoded so A&B reads A&amp;B, and the
                // sort only makes the check independent of order.
                Assert.Equal(new[] { "1 Printers", "2 Network", "3 A&amp;B" }, solutions.GetTopicWithPublicSolutions().Select(t => t.Sequence + " " + t.Name).OrderBy(t => t));
                // Making topic 3's only solution private drops that topic from the next call's
                // result.
                db.Execute("UPDATE _SOLUTION_ SET ISPRIVATE = 1 WHERE SEQ_TOPIC = 3");
                Assert.DoesNotContain(3, solutions.GetTopicWithPublicSolutions().Select(t => t.Sequence));
            }
        }

        [Fact]
        public void RateAndCommentOncePerRequester()
        {
            using (var db = new TestDatabase(Seed))
            using (var solutions = new BLL.Solutions.Solutions(db.Login()))
            {
                // PresistComment inserts a row for a new pair of solution and requester and
                // returns it with its new id; a second call for the same pair updates that row and
                // keeps its id.
                var saved = solutions.PresistComment(new SolutionDetail { SolutionId = 6, RequestorId = 12, Rating = 2, Comment = "Did not help" });
                Assert.True(saved.Id > 0);
                var again = solutions.PresistComment(new SolutionDetail { SolutionId = 6, RequestorId = 12, Rating = 5, Comment = "Works now" });
                Assert.Equal(saved.Id, again.Id);
                solutions.PresistComment(new SolutionDetail { SolutionId = 6, RequestorId = 13, Rating = 3 });

                // The lookup shows the update, rating 5 with the new comment, while requester 10
                // has no row on solution 6.
                var mine = solutions.GetSolutionDetailBySolutionAndUser(6, 12);
                Assert.Equal(new object[] { saved.Id, 5, "Works now" }, new object[] { mine.Id, mine.Rating, mine.Comment });
                Assert.Null(solutions.GetSolutionDetailBySolutionAndUser(6, 10));
                // Only two rows exist for solution 6, one per requester.
                Assert.Equal(2, db.Scalar("SELECT COUNT(*) FROM _SOLUTIONDET_ WHERE SEQ_SOLUTION = 6"));
                var rated = solutions.GetSolutionById(6);
                // The rating averages the rows, (5 + 3) / 2 = 4, and CommentCount is 1 because
                // requester 13 left no comment.
                Assert.Equal(new object[] { 4, 1.0 }, new object[] { rated.Rating, rated.CommentCount });
            }
        }
    }
}
