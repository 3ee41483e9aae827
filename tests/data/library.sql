INSERT INTO Artists (ID, Artist, Albums, Tracks) VALUES (1, 'The Beatles', 1, 2), (2, 'Miles Davis', 1, 2), (3, 'Björk', 1, 1);
INSERT INTO Albums (ID, Album, Artist, Year, Tracks) VALUES (1, 'Abbey Road', 'The Beatles', 1969, 2), (2, 'Kind of Blue', 'Miles Davis', 1959, 2), (3, 'Homogenic', 'Björk', 1997, 1);
INSERT INTO ArtistsAlbums (IDArtist, IDAlbum) VALUES (1, 1), (2, 2), (3, 3);
INSERT INTO Genres (IDGenre, GenreName, UsageCount) VALUES (1, 'Rock', 2), (2, 'Jazz', 2), (3, 'Electronic', 1);
INSERT INTO GenresSongs (IDGenre, IDSong) VALUES (1, 1), (1, 2), (2, 3), (2, 4), (3, 5);
INSERT INTO Folders (ID, Folder, IDParentFolder, TrackCount) VALUES (1, '{dir}', 0, 5), (2, 'rock', 1, 3), (3, 'jazz', 1, 2), (4, 'empty', 1, 0);
INSERT INTO Songs (ID, SongTitle, Artist, AlbumArtist, Album, IDAlbum, IDFolder, SongPath, Genre, Year, DiscNumber, TrackNumber, SongLength, Rating, Lyrics, Mood, Tempo) VALUES
 (1, 'Come Together', 'The Beatles', 'The Beatles', 'Abbey Road', 1, 2, '{dir}/rock/come_together.mp3', 'Rock', 19690926, 1, '1', 259000, 100, 'Here come old flat top', 'Happy', 'Fast'),
 (2, 'Something', 'The Beatles', 'The Beatles', 'Abbey Road', 1, 2, '{dir}/rock/something.mp3', 'Rock', 19690926, 1, '2', 182000, 80, NULL, NULL, NULL),
 (3, 'So What', 'Miles Davis', 'Miles Davis', 'Kind of Blue', 2, 3, '{dir}/jazz/so_what.mp3', 'Jazz', 19590817, 1, '1', 562000, -1, NULL, 'Calm', NULL),
 (4, 'Blue in Green', 'Miles Davis & Bill Evans', 'Miles Davis', 'Kind of Blue', 2, 3, '{dir}/jazz/blue_in_green.mp3', 'Jazz', 19590817, 1, '3', 337000, 60, NULL, 'Calm', NULL),
 (5, 'Jóga', 'Björk', 'Björk', 'Homogenic', 3, 2, '{dir}/rock/joga.mp3', 'Electronic', 19970922, 1, '3', 305000, 90, NULL, NULL, NULL);
INSERT INTO Playlists (IDPlaylist, PlaylistName, ParentPlaylist, IsAutoPlaylist) VALUES (1, 'Favourites', 0, 0), (2, 'Road trip', 0, 0);
INSERT INTO PlaylistSongs (IDPlaylist, IDSong, SongOrder) VALUES (1, 1, 0), (1, 3, 1);
INSERT INTO Lists (IDListType, TextData, SortOrder) VALUES (1, 'Fast', 1), (2, 'Happy', 1), (2, 'Calm', 2);
