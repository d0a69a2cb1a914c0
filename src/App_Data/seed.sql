INSERT INTO CmsSections (ID, InternalName) VALUES (randomblob(16), 'Tours'), (randomblob(16), 'Bookings'), (randomblob(16), 'Need to Know'), (randomblob(16), 'About Us');
INSERT INTO CmsPages (ID, UrlName, Title, Body1, IsSpecial, TimeModified) VALUES
 (randomblob(16), 'contact-us', 'Contact Us', '<p>Send us your questions.</p>', 1, datetime('now')),
 (randomblob(16), 'agents', 'Agents', '<p>Travel agents: send us your booking enquiry.</p>', 1, datetime('now')),
 (randomblob(16), 'search', 'Search', '<p>Find a tour.</p>', 1, datetime('now')),
 (randomblob(16), 'favourites', 'Favourites', '<p>Your favourite tours.</p>', 1, datetime('now')),
 (randomblob(16), 'terms', 'Terms and Conditions', '<p>Terms and conditions.</p>', 1, datetime('now')),
 (randomblob(16), 'privacy', 'Privacy Policy', '<p>Privacy policy.</p>', 1, datetime('now'));
INSERT INTO CmsSnippets (ID, KeyName, Body, TimeModified) VALUES
 (randomblob(16), 'home', '<p>Welcome.</p>', datetime('now')),
 (randomblob(16), 'footer', '<p>Tours and travel.</p>', datetime('now'));
INSERT INTO UserLogins (ID, Email, PasswordSalt, PasswordHash) VALUES (randomblob(16), 'admin@example.com', 'c2VlZA', 'a68b1dbe9d3ae908002ef98d6e96e66c16a297ea89b8f0ea1204f4fde02997a8');
