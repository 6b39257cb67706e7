-- A small set of survey questions: one of each input type (1 yes/no, 2 scale 1-5, 3 multiple
-- choice, 4 rating rows, 5 frequency, 6 open text) and a follow-up question.
INSERT INTO question (id, category, category_no, description, question, question_no) VALUES
    (1, 'Symptoms', 'Symptomer', 'Think of the last 24 hours.', 'Have you coughed more than usual today?', 'Har du hostet mer enn vanlig i dag?'),
    (2, 'Risk Factor Perception', NULL, NULL, 'How polluted do you think the air is today?', NULL),
    (3, 'Protective Behaviors', NULL, 'Choose all that apply.', 'What did you do today to protect yourself from air pollution?', NULL),
    (4, 'Symptoms', 'Symptomer', NULL, 'Rate how strongly you notice each symptom.', NULL),
    (5, 'Protective Behaviors', NULL, NULL, 'How often do you check the air quality before going outside?', NULL),
    (6, 'Weather', NULL, NULL, 'Describe the weather and the air where you are.', NULL),
    (7, 'Follow-Up', NULL, NULL, 'Did the cough start after being outdoors?', NULL);
SELECT setval('question_id_seq', 7);

INSERT INTO option (id, value, value_no) VALUES
    (1, 'Yes', 'Ja'),
    (2, 'No', 'Nei'),
    (3, 'Very clean', NULL),
    (4, 'Clean', NULL),
    (5, 'Moderate', NULL),
    (6, 'Polluted', NULL),
    (7, 'Very polluted', NULL),
    (8, 'Stayed indoors', NULL),
    (9, 'Wore a mask', NULL),
    (10, 'Closed windows', NULL),
    (11, 'Itchy eyes', NULL),
    (12, 'Headache', NULL),
    (13, 'Shortness of breath', NULL),
    (14, 'Never', NULL),
    (15, 'Rarely', NULL),
    (16, 'Sometimes', NULL),
    (17, 'Often', NULL),
    (18, 'Always', NULL),
    (19, 'Your description', NULL);
SELECT setval('option_id_seq', 19);

INSERT INTO question_options (questionid, optionid, inputtypeid, followup_question_id) VALUES
    (1, 1, 1, 7), (1, 2, 1, NULL),
    (2, 3, 2, NULL), (2, 4, 2, NULL), (2, 5, 2, NULL), (2, 6, 2, NULL), (2, 7, 2, NULL),
    (3, 8, 3, NULL), (3, 9, 3, NULL), (3, 10, 3, NULL),
    (4, 11, 4, NULL), (4, 12, 4, NULL), (4, 13, 4, NULL),
    (5, 14, 5, NULL), (5, 15, 5, NULL), (5, 16, 5, NULL), (5, 17, 5, NULL), (5, 18, 5, NULL),
    (6, 19, 6, NULL),
    (7, 1, 1, NULL), (7, 2, 1, NULL);
