using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Firestore;
using Firebase.Storage;

namespace CalleRo.Database
{
    /// <summary>
    /// Loads news items from Firestore and resolves their storage files into download URLs,
    /// returning them in the order stored on the course document.
    /// </summary>
    public class ActualityFirestoreImpl : Actuality.IActualityDataGateway
    {
        private readonly FirebaseFirestore db;
        private readonly FirebaseStorage storage;
        
        public ActualityFirestoreImpl()
        {
            db = FirebaseFirestore.DefaultInstance;
            storage = FirebaseStorage.DefaultInstance;
        }

        public async Task<List<Actuality.ActualityData>> GetActualityDataListAsync()
        {
            // get the right order of games created from the admin dashboard new button
            var quizOrder = new List<object>();
            // The same course id is used here and in the Games query below, so both must change
            // together.
            DocumentSnapshot course = await db.Collection("Courses").Document("WYVmCzZreh0R5QjgakHL").GetSnapshotAsync();
            if (course.Exists)
            {
                var courseData = course.ToDictionary();
                // Each entry is a game document id; its position sets the item's slot in the
                // result.
                quizOrder = (List<object>)courseData["gamesOrder"];
            }

            // prepare the list
            var newsData = new Actuality.ActualityData[quizOrder.Count];

            // get all Actuality games
            QuerySnapshot games = await db.Collection("Games")
                .WhereEqualTo("courseId", "WYVmCzZreh0R5QjgakHL")
                .GetSnapshotAsync();

            // A game with a missing key or a failed cast or download is skipped, and the others are
            // still read.
            foreach (DocumentSnapshot game in games)
            {
                try
                {
                    var news = game.ToDictionary();
                    var title = news["name"].ToString();
                    var description = news["introDescription"].ToString();
                    var isAvailable = (bool)news["gameIsAvailableForKids"];

                    var medias = (List<object>)news["gameIntroMediaFiles"]; //liste de media quon peut retrouver depuis firebase (objet content title img etc)
                    var webUrl = news["introPDFURL"].ToString();

                    var coverDic = (Dictionary<string, object>)news["coverImage"];
                    
                    // The cover path is built from the stored image id; this download runs for
                    // every game, even ones not listed in the order.
                    var coverRef = storage.GetReferenceFromUrl("gs://kids-app-prod.example/Images/" + coverDic["id"] + "/image");
                    Uri coverUri = await coverRef.GetDownloadUrlAsync();
                    string coverUrl = coverUri.ToString();

                    string pdfUrl = null;
                    // Games without a PDF are expected to hold null here, which leaves pdfUrl
                    // null.
                    var pdfDic = (Dictionary<string, object>)news["introPDF"];
                    if (pdfDic != null)
                    {
                        var pdfRef = storage.GetReferenceFromUrl("gs://kids-app-prod.example/PDF/" + pdfDic["id"] + "/pdf");
                        Uri pdfUri = await pdfRef.GetDownloadUrlAsync();
                        pdfUrl = pdfUri.ToString();
                    }
                    var mediaList = new List<Actuality.MediaData>();
                    foreach (var media in medias)
                    {
                        var mediaType = ((Dictionary<string, object>)media)["type"].ToString();
                        var mediaUrl = ((Dictionary<string, object>)media)["url"].ToString();
                        var mediaData = new Actuality.MediaData(mediaType, mediaUrl);
                        mediaList.Add(mediaData);
                    }
                    // Intro audio is appended after the listed media, so it is the last entry
                    // handled when the content is shown.
                    var audioDic = (Dictionary<string, object>)news["introAudio"];
                    if (audioDic != null)
                    {
                        var audioRef = storage.GetReferenceFromUrl("gs://kids-app-prod.example/Audio/" + audioDic["id"] + "/audio");
                        Uri audioUri = await audioRef.GetDownloadUrlAsync();
                        var mediaData = new Actuality.MediaData("audio", audioUri.ToString());
                        mediaList.Add(mediaData);
                    }

                    // get the order of game created on the dashboard
                    for (int i = 0; i < quizOrder.Count; i++)
                    {
                        var quiz = (string)quizOrder[i];
                        // A game whose id is absent from the order is fetched but never placed in
                        // the result.
                        if (game.Id == quiz)
                        {
                            // fill the ordered list with the right data
                            newsData[i] = new Actuality.ActualityData(title, description, isAvailable, pdfUrl, webUrl, coverUrl, mediaList);
                        }   
                    }
                    pdfUrl = null;
                }
                catch (Exception)
                {
                    // The placeholder takes slot 0 only while no game fills it, and a game ordered
                    // first still replaces it; with an empty order there is no slot 0.
                    if (newsData.Length > 0 && newsData[0].title == null)
                        newsData[0] = new Actuality.ActualityData("No news for now",
                                "There is no news, come back later", true );
                }
            }
            return newsData.ConvertToList();
        }
    }
}
