-- Tables and columns the repositories' SQL and the models use.
CREATE EXTENSION IF NOT EXISTS postgis;

CREATE TABLE question (
    id serial PRIMARY KEY,
    category text,
    category_zh text,
    category_es text,
    category_tr text,
    category_de text,
    category_no text,
    description text,
    title text,
    question text,
    question_zh text,
    question_es text,
    question_tr text,
    question_de text,
    question_no text,
    image text
);

CREATE TABLE option (
    id serial PRIMARY KEY,
    value text,
    value_zh text,
    value_es text,
    value_tr text,
    value_de text,
    value_no text
);

CREATE TABLE question_options (
    questionid int NOT NULL REFERENCES question (id),
    optionid int NOT NULL REFERENCES option (id),
    inputtypeid int,
    followup_question_id int REFERENCES question (id)
);

CREATE TABLE answer (
    id serial PRIMARY KEY,
    questionid int,
    optionid int,
    userid text,
    rating int,
    freetext text,
    answeredat timestamp
);

CREATE TABLE air_quality_perception (
    id serial PRIMARY KEY,
    userid text,
    perception int,
    location geometry(Point, 4326),
    insert_time timestamp
);
